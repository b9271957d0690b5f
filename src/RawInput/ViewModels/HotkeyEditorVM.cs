/*
 * Lets the user pick a new hotkey by pressing it. capture creates a raw input source on first use
 * and sets the capturing flag. The next key-down from any keyboard then becomes a RawInputHotkey
 * for that key and device, ends capturing and refreshes text. result returns the latest hotkey,
 * and Dispose releases the source.
 */
using Caliburn.Micro;
using System;
using System.Windows;
using Whisper;

namespace RawInput.ViewModels
{
    /// <summary>
    /// Edits the hotkey: capture() takes the next key pressed on any keyboard.
    /// </summary>
    public sealed class HotkeyEditorVM : PropertyChangedBase, iRawInputCallback, IDisposable
    {
        private readonly iRawHotkeyWindow owner;
        private iRawInput rawInput;
        private Hotkey hotkey;
        private bool capturing;

        public HotkeyEditorVM(Hotkey hotkey, iRawHotkeyWindow owner)
        {
            this.hotkey = hotkey;
            this.owner = owner;
        }

        public string text => capturing ? "Press a key…" : hotkey.ToString();

        public void capture()
        {
            // The source is kept across captures and released only in Dispose.
            if (rawInput == null)
                rawInput = owner.createRawInput(this);
            capturing = true;
            NotifyOfPropertyChange(nameof(text));
        }

        public Hotkey result()
        {
            return hotkey;
        }

        /// <summary>
        /// Throws while a capture still waits for a key.
        /// </summary>
        public void validateHotkey(Window window)
        {
            if (capturing)
                throw new InvalidOperationException("Press the key you want for the hotkey first.");
        }

        void iRawInputCallback.message(in RawInputMessage message)
        {
            // Key-ups are ignored, so the capture records a key being pressed, not one being let
            // go.
            if (!capturing || !message.keyDown)
                return;
            // Keeping the device binds the new hotkey to that keyboard. Input with no device gives
            // null, which means any keyboard.
            hotkey = new RawInputHotkey(message.vkey, message.device);
            capturing = false;
            NotifyOfPropertyChange(nameof(text));
        }

        void iRawInputCallback.hotkey() { }

        void iRawInputCallback.hotkeyDeviceLost() { }

        public void Dispose()
        {
            rawInput?.Dispose();
            rawInput = null;
        }
    }
}

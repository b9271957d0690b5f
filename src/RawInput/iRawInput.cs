using System;

namespace RawInput
{
    /// <summary>
    /// A window that can receive raw keyboard input.
    /// </summary>
    public interface iRawHotkeyWindow
    {
        iRawInput createRawInput(iRawInputCallback callback);
    }

    public interface iRawInput : IDisposable
    {
        /// <summary>
        /// Null stops watching for a hotkey.
        /// </summary>
        void setHotkey(RawInputHotkey hotkey);
    }

    public interface iRawInputCallback
    {
        /// <summary>
        /// The hotkey went down; auto-repeat does not call this again.
        /// </summary>
        void hotkey();

        /// <summary>
        /// The keyboard of the hotkey was removed from the system.
        /// </summary>
        void hotkeyDeviceLost();

        /// <summary>
        /// Every key, from any keyboard.
        /// </summary>
        void message(in RawInputMessage message);
    }

    public readonly struct RawInputMessage
    {
        public readonly string device;
        public readonly ushort vkey;
        public readonly bool keyDown;

        public RawInputMessage(string device, ushort vkey, bool keyDown)
        {
            this.device = device;
            this.vkey = vkey;
            this.keyDown = keyDown;
        }
    }
}

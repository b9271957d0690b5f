/*
 * A hotkey kept as a virtual key code and an optional keyboard device name, stored as two registry
 * values. register asks the window for a raw input source, sets this hotkey on it and returns a
 * registration. That registration forwards presses and device loss to the handler.
 */
using EngineCommon;
using Microsoft.Win32;
using System;
using Whisper;

namespace RawInput
{
    /// <summary>
    /// A virtual key, on one keyboard or, with no device name, on any.
    /// </summary>
    public sealed class RawInputHotkey : Hotkey
    {
        private const string valKey = "hotkey";
        private const string valDevice = "hotkeyDevice";
        private const ushort VK_SCROLL = 0x91;

        internal readonly ushort vkey;
        internal readonly string device;

        internal RawInputHotkey(ushort vkey, string device)
        {
            this.vkey = vkey;
            this.device = device;
        }

        /// <summary>
        /// Scroll Lock on any keyboard when nothing was saved.
        /// </summary>
        public static RawInputHotkey loadOrDefault(RegistryKey key)
        {
            int? vkey = key.getDword(valKey);
            // A saved value outside 0 to 65535 makes the checked cast throw OverflowException. A
            // missing device value reads as null, which means any keyboard.
            return new RawInputHotkey(checked((ushort)(vkey ?? VK_SCROLL)), key.GetValue(valDevice) as string);
        }

        public override void save(RegistryKey key)
        {
            key.setDword(valKey, vkey);
            // Deleting the device value keeps a later load from reading a stale device name.
            if (device == null)
                key.deleteValue(valDevice);
            else
                key.SetValue(valDevice, device);
        }

        public override string ToString()
        {
            // The Keys enum gives the name; for example, 0x91 prints as "Scroll".
            string name = ((System.Windows.Forms.Keys)vkey).ToString();
            return device == null ? name : $"{name} on {device}";
        }

        public override IDisposable register(iDictationHotkeyWindow window, iDictationHotkey handler)
        {
            var registration = new Registration(handler);
            // The explicit cast throws InvalidCastException unless window.window implements
            // iRawHotkeyWindow.
            registration.rawInput = ((iRawHotkeyWindow)window.window).createRawInput(registration);
            registration.rawInput.setHotkey(this);
            return registration;
        }

        /// <summary>
        /// Forwards the hotkey to the handler; the window owns the raw input, so Dispose only clears the hotkey.
        /// </summary>
        private sealed class Registration : iRawInputCallback, IDisposable
        {
            private readonly iDictationHotkey handler;
            internal iRawInput rawInput;

            public Registration(iDictationHotkey handler)
            {
                this.handler = handler;
            }

            void iRawInputCallback.hotkey() => handler.handleHotKey();

            void iRawInputCallback.hotkeyDeviceLost() => handler.hotkeyDeviceLost();

            /// <summary>
            /// Plain key messages are ignored; only hotkey events reach the handler.
            /// </summary>
            void iRawInputCallback.message(in RawInputMessage message) { }

            public void Dispose()
            {
                rawInput.setHotkey(null);
            }
        }
    }
}

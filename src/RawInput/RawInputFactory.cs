/*
 * Receives raw keyboard input for a window and turns each WM_INPUT into a RawInputMessage for a
 * callback. A hook on the window's HwndSource routes WM_INPUT to input, and routes device arrival
 * and removal to a cache of device names. input reports every key, then checks for the configured
 * hotkey and calls the callback once per physical press. Dispose unregisters keyboard input and
 * removes the hook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using Whisper;

namespace RawInput
{
    public static class RawInputFactory
    {
        /// <summary>
        /// Receives the raw input of every keyboard on that window, in the background too.
        /// </summary>
        public static iRawInput setupRawInput(Window window, iRawInputCallback callback)
        {
            // Keyboard registration is per process, so when this is called more than once, the
            // latest registration's window and flags apply.
            return new RawKeyboard(window.handle(), callback);
        }

        private sealed class RawKeyboard : iRawInput
        {
            const int WM_INPUT_DEVICE_CHANGE = 0x00FE;
            const int WM_INPUT = 0x00FF;
            const uint RIDEV_REMOVE = 0x1;
            /// <summary>
            /// INPUTSINK delivers input while the window is in the background. DEVNOTIFY adds
            /// WM_INPUT_DEVICE_CHANGE messages when keyboards arrive or leave.
            /// </summary>
            const uint RIDEV_INPUTSINK = 0x100;
            const uint RIDEV_DEVNOTIFY = 0x2000;
            const uint RID_INPUT = 0x10000003;
            const uint RIDI_DEVICENAME = 0x20000007;
            const uint RIM_TYPEKEYBOARD = 1;
            const int GIDC_ARRIVAL = 1;
            const int GIDC_REMOVAL = 2;
            /// <summary>
            /// Set in RAWKEYBOARD.flags on key-up; clear means key-down.
            /// </summary>
            const ushort RI_KEY_BREAK = 1;

            [StructLayout(LayoutKind.Sequential)]
            struct RAWINPUTDEVICE
            {
                public ushort usagePage;
                public ushort usage;
                public uint flags;
                public IntPtr hwndTarget;
            }

            /// <summary>
            /// Read straight from the GetRawInputData buffer. The IntPtr fields keep the header the
            /// right size on both 32- and 64-bit processes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            struct RAWINPUTHEADER
            {
                public uint type;
                public uint size;
                public IntPtr device;
                public IntPtr wParam;
            }

            [StructLayout(LayoutKind.Sequential)]
            struct RAWKEYBOARD
            {
                public ushort makeCode;
                public ushort flags;
                public ushort reserved;
                public ushort vkey;
                public uint message;
                public uint extraInformation;
            }

            [DllImport("user32.dll", SetLastError = true)]
            static extern bool RegisterRawInputDevices(RAWINPUTDEVICE[] devices, uint count, uint size);

            [DllImport("user32.dll")]
            static extern uint GetRawInputData(IntPtr rawInput, uint command, IntPtr data, ref uint size, uint headerSize);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            static extern uint GetRawInputDeviceInfoW(IntPtr device, uint command, StringBuilder data, ref uint size);

            readonly HwndSource source;
            readonly iRawInputCallback callback;
            /// <summary>
            /// Names of the keyboards seen, so a removed one can still be named.
            /// </summary>
            readonly Dictionary<IntPtr, string> devices = new Dictionary<IntPtr, string>();
            /// <summary>
            /// Null means no hotkey is watched.
            /// </summary>
            RawInputHotkey hotkey;
            /// <summary>
            /// True while the hotkey is held, so auto-repeat key-downs are not reported as new
            /// presses.
            /// </summary>
            bool hotkeyDown;

            public RawKeyboard(IntPtr hwnd, iRawInputCallback callback)
            {
                this.callback = callback;
                // Registration runs before the hook is added, so a throw here leaves no hook
                // behind.
                register(RIDEV_INPUTSINK | RIDEV_DEVNOTIFY, hwnd);
                source = HwndSource.FromHwnd(hwnd);
                source.AddHook(hook);
            }

            /// <summary>
            /// Throws when registering fails; removing is not checked.
            /// </summary>
            static void register(uint flags, IntPtr hwnd)
            {
                // Generic desktop controls, keyboard
                var keyboard = new RAWINPUTDEVICE { usagePage = 1, usage = 6, flags = flags, hwndTarget = hwnd };
                // A failed removal is tolerated. A removal must name no target window, which is
                // why Dispose passes IntPtr.Zero.
                if (!RegisterRawInputDevices(new[] { keyboard }, 1, (uint)Marshal.SizeOf<RAWINPUTDEVICE>()) && flags != RIDEV_REMOVE)
                    throw new Win32Exception();
            }

            public void setHotkey(RawInputHotkey hotkey)
            {
                this.hotkey = hotkey;
                // Clearing the held state keeps a key still down under the old hotkey from
                // swallowing the first press of the new one.
                hotkeyDown = false;
            }

            /// <summary>
            /// The first call with a null buffer returns the name length in characters in size. The
            /// second call fills a buffer of that length, and the result is cached by handle.
            /// </summary>
            string deviceName(IntPtr device)
            {
                if (devices.TryGetValue(device, out string name))
                    return name;
                uint size = 0;
                GetRawInputDeviceInfoW(device, RIDI_DEVICENAME, null, ref size);
                var buffer = new StringBuilder((int)size);
                GetRawInputDeviceInfoW(device, RIDI_DEVICENAME, buffer, ref size);
                name = buffer.ToString();
                devices[device] = name;
                return name;
            }

            IntPtr hook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                // For WM_INPUT, lParam is the raw input handle; for device changes, it is the
                // device handle.
                if (msg == WM_INPUT)
                    input(lParam);
                else if (msg == WM_INPUT_DEVICE_CHANGE && (int)wParam == GIDC_ARRIVAL)
                    deviceName(lParam);
                else if (msg == WM_INPUT_DEVICE_CHANGE && (int)wParam == GIDC_REMOVAL && devices.TryGetValue(lParam, out string name))
                {
                    devices.Remove(lParam);
                    // Only a hotkey bound to that keyboard's name reports the loss. A hotkey for
                    // any keyboard has a null device and never matches.
                    if (hotkey != null && hotkey.device == name)
                        callback.hotkeyDeviceLost();
                }
                // Unhandled, so DefWindowProc cleans up the raw input.
                return IntPtr.Zero;
            }

            void input(IntPtr rawInput)
            {
                // The call with no buffer only reports the size needed. The later call copies the
                // header and the keyboard data together.
                uint headerSize = (uint)Marshal.SizeOf<RAWINPUTHEADER>();
                uint size = 0;
                GetRawInputData(rawInput, RID_INPUT, IntPtr.Zero, ref size, headerSize);
                IntPtr buffer = Marshal.AllocHGlobal((int)size);
                try
                {
                    // Any count other than the requested size means the copy failed, for example
                    // (uint)-1 on error, and the message is skipped.
                    if (GetRawInputData(rawInput, RID_INPUT, buffer, ref size, headerSize) != size)
                        return;
                    var header = Marshal.PtrToStructure<RAWINPUTHEADER>(buffer);
                    if (header.type != RIM_TYPEKEYBOARD)
                        return;
                    // The keyboard data follows the header directly in the buffer.
                    var keyboard = Marshal.PtrToStructure<RAWKEYBOARD>(buffer + (int)headerSize);
                    // Injected input has no device.
                    string device = header.device == IntPtr.Zero ? null : deviceName(header.device);
                    bool keyDown = (keyboard.flags & RI_KEY_BREAK) == 0;
                    // Every key goes to the callback before the hotkey test, whether or not it is
                    // the hotkey.
                    callback.message(new RawInputMessage(device, keyboard.vkey, keyDown));

                    // Skips keys other than the hotkey, and skips keys from another keyboard when
                    // the hotkey names one. Input with a null device only matches a hotkey for any
                    // keyboard.
                    if (hotkey == null || keyboard.vkey != hotkey.vkey || (hotkey.device != null && hotkey.device != device))
                        return;
                    // Auto-repeat sends more key-downs before the key-up.
                    bool pressed = keyDown && !hotkeyDown;
                    // Example: key-down, repeated key-down, key-up give pressed values of true,
                    // false, false, so the callback runs once per press.
                    hotkeyDown = keyDown;
                    if (pressed)
                        callback.hotkey();
                }
                finally
                {
                    // Runs on every path, including the early returns.
                    Marshal.FreeHGlobal(buffer);
                }
            }

            public void Dispose()
            {
                // Unregistering removes keyboard raw input for the whole process, not just this
                // window.
                register(RIDEV_REMOVE, IntPtr.Zero);
                // The window's source may already be disposed if the window was closed first.
                if (!source.IsDisposed)
                    source.RemoveHook(hook);
            }
        }
    }
}

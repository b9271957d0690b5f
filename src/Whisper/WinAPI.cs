/*
 * Win32 helpers: the native handle of a WPF window, and user32 imports that read and write a
 * 32-bit value of a window's data at a given index.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Whisper
{
    public static class WinAPI
    {
        /// <summary>
        /// The window's native handle, zero before it has one.
        /// </summary>
        public static IntPtr handle(this Window window)
        {
            return new WindowInteropHelper(window).Handle;
        }
    }

    public static class InputUtils
    {
        [DllImport("user32.dll")]
        public static extern int GetWindowLongW(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        public static extern int SetWindowLongW(IntPtr hwnd, int index, int value);
    }
}

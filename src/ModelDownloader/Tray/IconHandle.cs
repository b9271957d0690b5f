/*
 * Owns a copy of a window's icon so that the copy can be destroyed without touching the original.
 * getIconHandle asks the window for its small icon and falls back to the system application icon,
 * then copies whichever it got. The implicit conversion hands the raw handle to native calls, and
 * Dispose destroys the copy once.
 */
using System;
using System.Runtime.InteropServices;

namespace ModelDownloader.Tray
{
    /// <summary>
    /// An icon this object owns and destroys.
    /// </summary>
    public sealed class IconHandle : IDisposable
    {
        const int WM_GETICON = 0x7F;
        const int ICON_SMALL2 = 2;
        const int IDI_APPLICATION = 32512;

        [DllImport("user32.dll")]
        static extern IntPtr SendMessageW(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern IntPtr LoadIconW(IntPtr instance, IntPtr name);

        [DllImport("user32.dll")]
        static extern IntPtr CopyIcon(IntPtr icon);

        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr icon);

        IntPtr handle;

        IconHandle(IntPtr handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// A copy of the window's small icon, or of the system's application icon when it has none.
        /// </summary>
        public static IconHandle getIconHandle(IntPtr hwnd)
        {
            // WM_GETICON with ICON_SMALL2 returns the window's small icon, which the system may
            // derive from the large one. Zero means the window has no icon.
            IntPtr icon = SendMessageW(hwnd, WM_GETICON, (IntPtr)ICON_SMALL2, IntPtr.Zero);
            if (icon == IntPtr.Zero)
                icon = LoadIconW(IntPtr.Zero, (IntPtr)IDI_APPLICATION);
            // Copying gives this object a handle it may destroy. Neither the window's icon nor the
            // shared system icon is affected when the copy is destroyed.
            return new IconHandle(CopyIcon(icon));
        }

        public static implicit operator IntPtr(IconHandle icon) => icon.handle;

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
                DestroyIcon(handle);
            // Zeroing the handle makes a second Dispose do nothing.
            handle = IntPtr.Zero;
        }
    }
}

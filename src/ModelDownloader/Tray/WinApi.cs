/*
 * Native shell and user32 calls for the tray icon. Shell_NotifyIconW adds or removes the icon,
 * showMenu pops up its context menu at the cursor, and moveToTop reorders a window in the z-order.
 * The menu item ids are GameChat.TrayIcon constants, so the WM_COMMAND the window receives carries
 * those same values.
 */
using System;
using System.Runtime.InteropServices;

namespace ModelDownloader.Tray
{
    public static class WinApi
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern bool Shell_NotifyIconW(NotifyCommand command, ref NotifyIconData data);

        [StructLayout(LayoutKind.Sequential)]
        struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// MF_STRING is zero, so each item is a plain, enabled text entry.
        /// </summary>
        const uint MF_STRING = 0;
        /// <summary>
        /// Lets the user choose menu items with either mouse button.
        /// </summary>
        const uint TPM_RIGHTBUTTON = 2;
        const uint SWP_NOSIZE = 1;
        const uint SWP_NOMOVE = 2;
        const uint SWP_NOACTIVATE = 0x10;

        [DllImport("user32.dll")]
        static extern IntPtr CreatePopupMenu();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern bool AppendMenuW(IntPtr menu, uint flags, UIntPtr id, string text);

        [DllImport("user32.dll")]
        static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        static extern bool TrackPopupMenuEx(IntPtr menu, uint flags, int x, int y, IntPtr hwnd, IntPtr parameters);

        [DllImport("user32.dll")]
        static extern bool DestroyMenu(IntPtr menu);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hwnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags);

        /// <summary>
        /// The tray icon's menu at the cursor; the chosen command comes back to the window as WM_COMMAND.
        /// </summary>
        public static void showMenu(IntPtr hwnd)
        {
            // Each call builds a fresh menu and destroys it once tracking ends.
            IntPtr menu = CreatePopupMenu();
            AppendMenuW(menu, MF_STRING, (UIntPtr)GameChat.TrayIcon.idRestore, "Restore mouse");
            AppendMenuW(menu, MF_STRING, (UIntPtr)GameChat.TrayIcon.idReturnToConfig, "Back to settings");
            AppendMenuW(menu, MF_STRING, (UIntPtr)GameChat.TrayIcon.idQuitApplication, "Quit");
            GetCursorPos(out POINT cursor);
            // Without this the menu stays open when the user clicks elsewhere.
            SetForegroundWindow(hwnd);
            // Without TPM_RETURNCMD, this call returns only after the menu closes and posts the
            // chosen id as WM_COMMAND. That is why the menu can be destroyed right after it.
            TrackPopupMenuEx(menu, TPM_RIGHTBUTTON, cursor.x, cursor.y, hwnd, IntPtr.Zero);
            DestroyMenu(menu);
        }

        /// <summary>
        /// Brings the window to the top of the z-order without moving or activating it.
        /// </summary>
        public static void moveToTop(IntPtr hwnd, bool topmost)
        {
            // (IntPtr)(-1) is HWND_TOPMOST and zero is HWND_TOP. False therefore raises the window
            // above other windows without making it topmost.
            IntPtr insertAfter = topmost ? (IntPtr)(-1) : IntPtr.Zero;
            // The zero position and size are ignored because of SWP_NOMOVE and SWP_NOSIZE.
            SetWindowPos(hwnd, insertAfter, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
        }
    }
}

/*
 * Lets an object handle a WPF window's native messages through an HwndSource hook. subscribe wraps
 * the object in a hook delegate and keeps the pair in a static table, so that unsubscribe can
 * remove the same delegate later. The table is keyed by the hook object alone, so subscribing the
 * same object twice throws from Dictionary.Add.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using Whisper;

namespace ModelDownloader.Tray
{
    public interface iWindowMessageHook
    {
        /// <summary>
        /// A non-null result marks the message handled.
        /// </summary>
        nint? windowMessageHook(nint hwnd, int message, nint wParam, nint lParam);
    }

    public static class WindowMessageHookExt
    {
        static readonly Dictionary<iWindowMessageHook, HwndSourceHook> hooks = new Dictionary<iWindowMessageHook, HwndSourceHook>();

        public static void subscribe(this Window window, iWindowMessageHook hook)
        {
            HwndSourceHook sourceHook = (IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled) =>
            {
                nint? result = hook.windowMessageHook(hwnd, message, wParam, lParam);
                handled = result.HasValue;
                // A null result leaves handled false and returns zero, so the message goes on to
                // other hooks and the window procedure.
                return result ?? 0;
            };
            hooks.Add(hook, sourceHook);
            HwndSource.FromHwnd(window.handle()).AddHook(sourceHook);
        }

        public static void unsubscribe(this Window window, iWindowMessageHook hook)
        {
            if (!hooks.TryGetValue(hook, out HwndSourceHook sourceHook))
                return;
            hooks.Remove(hook);
            // The entry leaves the table even when the window's source is already gone and
            // FromHwnd returns null.
            HwndSource.FromHwnd(window.handle())?.RemoveHook(sourceHook);
        }
    }
}

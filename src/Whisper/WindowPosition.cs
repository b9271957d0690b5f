/*
 * Saves a window's top-left corner in the registry as two DWORD values whose names start with a
 * given prefix, and restores it. Coordinates are rounded to whole pixels when captured. load
 * returns a position only when both values are present. WindowScreenHelper pulls a window back
 * inside the virtual screen.
 */
using EngineCommon;
using Microsoft.Win32;
using System;
using System.Windows;

namespace Whisper
{
    /// <summary>
    /// A window's position, kept in the registry.
    /// </summary>
    public readonly struct WindowPosition
    {
        private readonly int left;
        private readonly int top;

        private WindowPosition(int left, int top)
        {
            this.left = left;
            this.top = top;
        }

        /// <summary>
        /// Math.Round rounds halves to even by default, so 10.5 becomes 10 and 11.5 becomes 12.
        /// </summary>
        public WindowPosition(Window window) :
            this((int)Math.Round(window.Left), (int)Math.Round(window.Top))
        { }

        public void save(RegistryKey key, string name)
        {
            key.setDword(name + "Left", left);
            key.setDword(name + "Top", top);
        }

        /// <summary>
        /// Null when no position was saved.
        /// </summary>
        public static WindowPosition? load(RegistryKey key, string name)
        {
            int? left = key.getDword(name + "Left");
            int? top = key.getDword(name + "Top");
            // A pair with only one of its two values counts as no saved position.
            if (left.HasValue && top.HasValue)
                return new WindowPosition(left.Value, top.Value);
            return null;
        }

        public void apply(Window window)
        {
            window.Left = left;
            window.Top = top;
        }
    }

    public static class WindowScreenHelper
    {
        /// <summary>
        /// Moves the window so it lies within the virtual screen.
        /// </summary>
        public static void moveIntoScreen(Window window)
        {
            // Left may range from the screen's left edge to that edge plus width minus the
            // window's width. With left 0 and width 1920, a 300-wide window at 1800 moves to 1620.
            window.Left = clamp(window.Left, SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenWidth - window.ActualWidth);
            window.Top = clamp(window.Top, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenHeight - window.ActualHeight);
        }

        private static double clamp(double position, double min, double range)
        {
            // Max is applied last, so when range is negative, as for a window wider than the
            // screen, the result is min.
            return Math.Max(min, Math.Min(position, min + range));
        }
    }
}

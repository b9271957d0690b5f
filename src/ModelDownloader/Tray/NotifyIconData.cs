/*
 * Declares the command, state and flag values for Shell_NotifyIconW and the NOTIFYICONDATAW layout
 * passed to it. CreateDefault fills in the struct size, the owner window and the callback message,
 * and flags message, icon and tip as valid. It leaves IconHandle and ToolTipText for the caller to
 * set.
 */
using System;
using System.Runtime.InteropServices;

namespace ModelDownloader.Tray
{
    public enum NotifyCommand : uint
    {
        Add = 0,
        Delete = 2,
    }

    public enum IconState : uint
    {
        Visible = 0,
        Hidden = 1,
    }

    /// <summary>
    /// Bits of ValidMembers that tell the shell which fields to read. They combine: Message | Icon
    /// | Tip is 7.
    /// </summary>
    [Flags]
    public enum IconDataMembers : uint
    {
        Message = 1,
        Icon = 2,
        Tip = 4,
        State = 8,
    }

    /// <summary>
    /// NOTIFYICONDATAW
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NotifyIconData
    {
        /// <summary>
        /// Must hold the marshaled size of the whole struct; the shell reads it to tell which
        /// layout version it was given.
        /// </summary>
        public uint size;
        public IntPtr WindowHandle;
        public uint iconId;
        public IconDataMembers ValidMembers;
        public uint CallbackMessageId;
        public IntPtr IconHandle;
        /// <summary>
        /// ByValTStr inlines a fixed UTF-16 buffer of 128 characters so the layout matches the
        /// native struct. Longer text is cut to fit with room for the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string ToolTipText;
        public IconState IconState;
        public IconState StateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string balloonText;
        /// <summary>
        /// One native union slot: the balloon timeout, or the interface version when setting the
        /// version.
        /// </summary>
        public uint timeoutOrVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string balloonTitle;
        public uint balloonFlags;
        public Guid iconGuid;
        public IntPtr balloonIcon;

        /// <summary>
        /// The icon of that window, whose callback message is TrayIcon.msgTrayIcon.
        /// </summary>
        public static NotifyIconData CreateDefault(IntPtr handle)
        {
            // Fields not named stay zero, so iconId is 0 and no balloon or state value is sent.
            return new NotifyIconData
            {
                size = (uint)Marshal.SizeOf<NotifyIconData>(),
                WindowHandle = handle,
                ValidMembers = IconDataMembers.Message | IconDataMembers.Icon | IconDataMembers.Tip,
                CallbackMessageId = GameChat.TrayIcon.msgTrayIcon,
                StateMask = IconState.Hidden,
            };
        }
    }
}

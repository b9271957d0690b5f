using EngineCommon;

namespace Whisper.Views
{
    /// <summary>
    /// Symbols that flash on the indicator.
    /// </summary>
    public static class GameChatToastIcons
    {
        /// <summary>
        /// New text is on the clipboard.
        /// </summary>
        public const string pasteIcon = "📋";

        public static string getIcon(eGameChatTextStatus status)
        {
            return status == eGameChatTextStatus.TooShort ? "⌛" : pasteIcon;
        }
    }
}

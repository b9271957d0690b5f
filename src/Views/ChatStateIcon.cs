/*
 * Converts an eGameChatState into a one-symbol string for the indicator's binding. Idle and any
 * unlisted value give the hollow circle, and converting back throws.
 */
using EngineCommon;
using System;
using System.Globalization;
using System.Windows.Data;

namespace GameChat.Views
{
    /// <summary>
    /// Shows the chat state on the indicator as one symbol.
    /// </summary>
    public sealed class ChatStateIcon : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-enum bound value throws on this cast instead of falling to the
            // default.
            switch ((eGameChatState)value)
            {
                case eGameChatState.Recording: return "●";
                case eGameChatState.Transcribing: return "…";
                case eGameChatState.Error: return "!";
                default: return "○";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

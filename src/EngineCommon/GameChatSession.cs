namespace EngineCommon
{
    /// <summary>
    /// State of a game chat session, shown by the indicator.
    /// </summary>
    public enum eGameChatState : byte
    {
        Idle,
        Recording,
        Transcribing,
        Error,
    }

    /// <summary>
    /// Zero means the session produced text; other values carry only a toast icon.
    /// </summary>
    public enum eGameChatTextStatus : byte
    {
        Text = 0,
        TooShort,
    }

    /// <summary>
    /// A running game chat session of either engine; sessions are also IDisposable.
    /// </summary>
    public interface iGameChatSession
    {
        /// <summary>
        /// Starts recording when idle, stops it and transcribes when recording.
        /// </summary>
        void speechToText();
    }
}

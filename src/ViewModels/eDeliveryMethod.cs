namespace GameChat.ViewModels
{
    /// <summary>
    /// Where the transcribed text goes.
    /// </summary>
    public enum eDeliveryMethod : byte
    {
        Clipboard,
    }
}

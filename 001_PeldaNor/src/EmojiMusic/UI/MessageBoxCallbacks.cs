namespace EmojiMusic.UI
{
    /// <summary>
    /// Called when the message box is confirmed.
    /// </summary>
    public delegate void MessageBoxCallback(object payload);

    /// <summary>
    /// Called when the message box is cancelled.
    /// </summary>
    public delegate void MessageBoxCancelCallback();
}

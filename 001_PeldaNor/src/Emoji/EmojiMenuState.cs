namespace Emoji {
    /// <summary>
    /// The view the store is in; each renderer shows its root only in its own view.
    /// </summary>
    public enum EmojiMenuState {
        MainView,
        UnlockView,
        CelebrationView,
        PhotoView
    }
}

namespace EmojiMusic
{
    /// <summary>
    /// A source of playlists that knows which are open.
    /// </summary>
    public interface EmojiMusic_DataInterface
    {
        bool IsPlaylistUnlocked(int index);
    }
}

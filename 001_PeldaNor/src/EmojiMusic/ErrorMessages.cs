/*
 * Holds fixed title and message texts for the music content's boxes and wraps a title and message
 * into a pair for display.
 */
namespace EmojiMusic
{
    /// <summary>
    /// A message box text: its title and its message.
    /// </summary>
    public class ErrorMessagePair
    {
        public string title;
        public string message;

        /// <summary>
        /// Keeps both strings as given; nothing is trimmed or checked.
        /// </summary>
        public ErrorMessagePair(string title, string message)
        {
            this.title = title;
            this.message = message;
        }
    }

    /// <summary>
    /// The texts of the error and notice boxes the music content shows.
    /// </summary>
    public static class ErrorMessages
    {
        /// <summary>
        /// Each TITLE_ constant goes with the CONTENT_ constant of the same suffix, and GetMessage
        /// takes them as such a pair.
        /// </summary>
        public const string TITLE_UNLOCK_CONNECTION = "No connection";
        public const string CONTENT_UNLOCK_CONNECTION = "Connect to the internet to unlock this playlist.";
        public const string TITLE_UNLOCK_INVALID = "Invalid code";
        public const string CONTENT_UNLOCK_INVALID = "This code is not valid. Check it and try again.";
        public const string TITLE_UNLOCK_USED = "Code already used";
        public const string CONTENT_UNLOCK_USED = "This code has already been used.";
        public const string TITLE_UNLOCK_TOOMANYATTEMPTS = "Too many attempts";
        public const string CONTENT_UNLOCK_TOOMANYATTEMPTS = "Too many wrong codes. Try again later.";
        public const string TITLE_UNLOCK_OTHER = "Unlock failed";
        public const string CONTENT_UNLOCK_OTHER = "The playlist could not be unlocked. Try again later.";
        public const string TITLE_PLAYLIST_ERROR = "No playlist";
        public const string CONTENT_PLAYLIST_ERROR = "There is no playlist left to unlock.";
        public const string TITLE_PLAYLIST_OTHER = "Playlist unavailable";
        public const string CONTENT_PLAYLIST_OTHER = "This playlist cannot be loaded now. Connect to the internet and try again.";
        /// <summary>
        /// Same title text as TITLE_UNLOCK_CONNECTION, shown with the notice about opening the
        /// music offline the first time.
        /// </summary>
        public const string TITLE_FIRST_TIME = "No connection";
        public const string CONTENT_FIRST_TIME = "Connect to the internet the first time you open the music.";
        public const string TITLE_SONG_OFFLINE = "Song not downloaded";
        public const string CONTENT_SONG_OFFLINE = "This song needs an internet connection.";
        public const string TITLE_SONG_OTHER = "Song unavailable";
        public const string CONTENT_SONG_OTHER = "This song cannot be played now.";
        public const string TITLE_TIMES_UP = "Time's up";
        public const string CONTENT_TIMES_UP = "This playlist is locked again. Unlock it to keep listening.";

        /// <summary>
        /// Builds a new pair on each call with no lookup or check, so any two strings, or null,
        /// pass straight through. For example, GetMessage(TITLE_SONG_OFFLINE, CONTENT_SONG_OFFLINE)
        /// gives "Song not downloaded" and "This song needs an internet connection."
        /// </summary>
        public static ErrorMessagePair GetMessage(string title, string content)
        {
            return new ErrorMessagePair(title, content);
        }
    }
}

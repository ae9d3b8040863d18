using System;

namespace EmojiMusic
{
    /// <summary>
    /// A play waiting in the log folder to be sent to the music server.
    /// </summary>
    [Serializable]
    public class LogOffline
    {
        public string territory;
        public string language;
        public string playlistID;
        public string endReason;
        public int userId;
        public string userAgent;
        public float totalTimePlayed;
        public string dateTimePlayed;
        public string releaseId;
        public int formatId;
        public string trackId;
    }

    /// <summary>
    /// A play waiting in the log folder to be sent to the app's own server.
    /// </summary>
    [Serializable]
    public class LogOfflineInternal
    {
        public string trackTitle;
        public string albumName;
        public string artistName;
        public string trackID;
        public string streamDate;
        public string territoryLanguage;
        public string endReason;
        public int playedTime;
    }

    /// <summary>
    /// The body the app's own server takes for one play.
    /// </summary>
    [Serializable]
    public class LogInternal
    {
        public string track_title;
        public string album_name;
        public string artist_name;
        public string track_id;
        public string stream_date;
        public string territory_language;
        public string end_reason;
        public int played_time;
    }
}

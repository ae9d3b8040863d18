/*
 * Plain serializable classes mirror the JSON bodies, one namespace per request, so repeated names
 * such as Result and RootObject stay apart. Each RootObject wraps the reply's result object.
 */
using System;
using System.Collections.Generic;

// The bodies the music server and the app's own server take and give (JsonUtility field names).

namespace EmojiMusic.COM.Login
{
    [Serializable]
    public class Arguments
    {
        /// <summary>
        /// The leading underscores are part of the key names, since JsonUtility matches fields by
        /// their exact names.
        /// </summary>
        public string _username;
        public string _password;
    }

    [Serializable]
    public class Result
    {
        public string token;
        public string refresh_token;
    }

    [Serializable]
    public class RootObject
    {
        public Result result;
    }

    [Serializable]
    public class RefreshResult
    {
        public string token;
    }
}

namespace EmojiMusic.COM.Playlists
{
    [Serializable]
    public class Playlist
    {
        public int id;
        public string title;
        public string territory;
        /// <summary>
        /// Lists start empty, so a new object can be filled or read without a null check.
        /// </summary>
        public List<string> coverImageUrls = new List<string>();
    }

    [Serializable]
    public class Hit
    {
        public string _id;
        public Playlist playlist;
    }

    [Serializable]
    public class PlaylistList
    {
        public int count;
        public List<Hit> hits = new List<Hit>();
    }

    [Serializable]
    public class Result
    {
        public PlaylistList list;
    }

    [Serializable]
    public class RootObject
    {
        public Result result;
    }
}

namespace EmojiMusic.COM.Tracklist
{
    [Serializable]
    public class Track
    {
        public int id;
        public string cover;
        public string sevenDigitalTrackIdentifier;
        /// <summary>
        /// Held as a string here, while Playlists.Playlist and the unlock and user playlist results
        /// carry playlist ids as int.
        /// </summary>
        public string playlist_id;
        public string artistName;
        public string releaseTitle;
        public string releaseId;
        public int position;
        public string title;
        public string audioUrl;

        /// <summary>
        /// Joins id, artist, title and store identifier for logs. For example, id 7, artist A,
        /// title B and identifier 99 give "7 - A - B [99]".
        /// </summary>
        public string ToLogString()
        {
            return id + " - " + artistName + " - " + title + " [" + sevenDigitalTrackIdentifier + "]";
        }
    }

    [Serializable]
    public class Playlist
    {
        public int id;
        public string title;
        public List<Track> tracks = new List<Track>();
    }

    [Serializable]
    public class Item
    {
        public Playlist playlist;
    }

    [Serializable]
    public class Result
    {
        public Item item;
    }

    [Serializable]
    public class RootObject
    {
        public Result result;
    }
}

namespace EmojiMusic.COM.DownloadTrack
{
    /// <summary>
    /// Same fields as Tracklist.Track except releaseId, and with no log string.
    /// </summary>
    [Serializable]
    public class Track
    {
        public int id;
        public string cover;
        public string sevenDigitalTrackIdentifier;
        public string playlist_id;
        public string artistName;
        public string releaseTitle;
        public int position;
        public string title;
        public string audioUrl;
    }

    [Serializable]
    public class Result
    {
        public Track track;
    }

    [Serializable]
    public class RootObject
    {
        public Result result;
    }
}

namespace EmojiMusic.COM.Unlock
{
    [Serializable]
    public class Arguments
    {
        public string qr_code;
        public int user_id;
        public string device_id;
        public string country_code_language;
    }

    [Serializable]
    public class ResetArgs
    {
        public string qr_code;
    }

    [Serializable]
    public class Result
    {
        public int playlist_id;
        /// <summary>
        /// A long here, while SetUserPlayList.Arguments.timestamp is an int, the type
        /// Macros.DateTimeToUnixTimestamp returns.
        /// </summary>
        public long timestamp;
    }
}

namespace EmojiMusic.COM.Logs
{
    [Serializable]
    public class Log
    {
        public string endReason;
        public int userId;
        public string userAgent;
        public float totalTimePlayed;
        public string dateTimePlayed;
        public string releaseId;
        public int formatId;
        public string trackId;
    }

    [Serializable]
    public class Arguments
    {
        /// <summary>
        /// Several plays go to the server in one body, all under the one playlistId.
        /// </summary>
        public List<Log> logs = new List<Log>();
        public string playlistId;
    }

    [Serializable]
    public class Result
    {
        /// <summary>
        /// The reply is a list of strings under a key that is also named result.
        /// </summary>
        public List<string> result = new List<string>();
    }
}

namespace EmojiMusic.COM.SetUserPlayList
{
    [Serializable]
    public class Arguments
    {
        public int user_id;
        public int playlist_id;
        public int timestamp;
    }
}

namespace EmojiMusic.COM.GetUserPlayList
{
    [Serializable]
    public class UnlockedPlaylist
    {
        public int playlist_id;
        public long timestamp;
    }

    [Serializable]
    public class Result
    {
        public List<UnlockedPlaylist> unlocked_playlists = new List<UnlockedPlaylist>();
    }
}

namespace EmojiMusic.COM.QrCode
{
    [Serializable]
    public class Result
    {
        public int playlist_id;
    }
}

namespace EmojiMusic.COM.Error
{
    [Serializable]
    public class Response
    {
        /// <summary>
        /// Holds the error text a server reply carries.
        /// </summary>
        public string error;
    }
}

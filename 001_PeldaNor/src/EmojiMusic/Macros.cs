using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EmojiMusic
{
    /// <summary>
    /// Shared values of the music content: the territory and language of the requests, the QR code
    /// lists, how long an unlock lasts and the server addresses. The addresses are templates whose
    /// {VARn} tags the requests replace; URL and URLInternal put the server of this machine's
    /// setting file (StreamingAssets/EmojiMusicServer.txt) in front of them.
    /// </summary>
    public static class Macros
    {
        public const string SETTINGS_FILE = "EmojiMusicServer.txt";

        public static string territoryCode = "GB";
        public static string languageCode = "en";

        /// <summary>
        /// How long an unlocked playlist stays open.
        /// </summary>
        public static TimeSpan MAX_TIME = TimeSpan.FromDays(4);

        /// <summary>
        /// Codes the server checks; each opens the playlist the server names.
        /// </summary>
        public static List<string> QrCodes = new List<string> { "EMQR2001", "EMQR2002", "EMQR2003" };

        /// <summary>
        /// Codes of the first print run: each opens one random locked playlist, once, with no server.
        /// </summary>
        public static List<string> QrCodes_old = new List<string> { "EMQR1001", "EMQR1002", "EMQR1003" };

        /// <summary>
        /// Title marks of the 24 collection playlists and their number in the collection.
        /// </summary>
        public static List<KeyValuePair<string, int>> playlists = CollectionMarks();

        public const string tag_VAR1 = "{VAR1}";
        public const string tag_VAR2 = "{VAR2}";
        public const string tag_VAR3 = "{VAR3}";
        public const string tag_VAR4 = "{VAR4}";

        public const string url_login = "/auth/login";
        public const string url_refresh = "/auth/refresh";
        public const string url_playlist = "/" + tag_VAR1 + "/" + tag_VAR2 + "/playlists";
        public const string url_tracklist = "/" + tag_VAR1 + "/" + tag_VAR2 + "/playlists/" + tag_VAR3 + "/tracks";
        public const string url_download = "/" + tag_VAR1 + "/" + tag_VAR2 + "/playlists/" + tag_VAR3 + "/tracks/" + tag_VAR4;
        public const string url_logs = "/" + tag_VAR1 + "/" + tag_VAR2 + "/logs";

        public const string url_internal_getUserLists = "/users/" + tag_VAR1 + "/playlists";
        public const string url_internal_setUserLists = "/users/playlists";
        public const string url_internal_unlock = "/unlock";
        public const string url_internal_qrcode = "/qrcode/" + tag_VAR1 + "/" + tag_VAR2;
        public const string url_internal_Logs = "/logs";

        public static string URL(string path)
        {
            return Setting("URL") + path;
        }

        public static string URLInternal(string path)
        {
            return Setting("URL_INTERNAL") + path;
        }

        /// <summary>
        /// A "KEY value" line of the setting file, read on each call; "" when the file or key is missing.
        /// </summary>
        static string Setting(string key)
        {
            string path = Path.Combine(Application.streamingAssetsPath, SETTINGS_FILE);
            if (!File.Exists(path))
            {
                return "";
            }
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith(key + " "))
                {
                    return line.Substring(key.Length + 1).Trim().TrimEnd('/');
                }
            }
            return "";
        }

        public static int DateTimeToUnixTimestamp(DateTime dateTime)
        {
            return (int)(dateTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public static DateTime UnixTimestampToDateTime(double unixTimeStamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp);
        }

        static List<KeyValuePair<string, int>> CollectionMarks()
        {
            var marks = new List<KeyValuePair<string, int>>();
            for (int i = 1; i <= 24; i++)
            {
                marks.Add(new KeyValuePair<string, int>("#" + i.ToString("00"), i));
            }
            return marks;
        }
    }
}

using System;
using System.Collections;
using UnityEngine;

namespace EmojiMusic
{
    /// <summary>
    /// The result a RequestManager event carries: success, the HTTP code and body of a failure, and
    /// the parsed reply of the request that finished.
    /// </summary>
    public class RequestArgs : EventArgs
    {
        public bool success;
        public int code;
        public string message;

        public EmojiMusic.COM.Playlists.RootObject playlist;
        public EmojiMusic.COM.Tracklist.RootObject tracklist;
        public EmojiMusic.COM.DownloadTrack.RootObject download;
        public EmojiMusic.COM.GetUserPlayList.Result userUnlockedPlaylist;
        public EmojiMusic.COM.Unlock.Result unlock;

        public int playlistIndex;
        public int[] playlistCountryIds;
        public double timestamp;
        public string playlistID;

        public RequestArgs(bool success, int code = -1, string message = null)
        {
            this.success = success;
            this.code = code;
            this.message = message;
        }
    }

    /// <summary>
    /// Runs a request routine on its owner; result holds the last value the routine yielded (its
    /// Response) once coroutine has finished.
    /// </summary>
    public class RequestCoroutine
    {
        public Coroutine coroutine { get; private set; }
        public object result;

        readonly IEnumerator target;

        public RequestCoroutine(MonoBehaviour owner, IEnumerator target)
        {
            this.target = target;
            coroutine = owner.StartCoroutine(Run());
        }

        IEnumerator Run()
        {
            while (target.MoveNext())
            {
                result = target.Current;
                yield return result;
            }
        }
    }

    /// <summary>
    /// An HTTP answer: its code (-1 without a connection), its body and whether it failed.
    /// </summary>
    public class Response
    {
        public long code;
        public string data;
        public bool hasError;
    }

    public class HeaderElem
    {
        public string key;
        public string val;

        public HeaderElem(string key, string val)
        {
            this.key = key;
            this.val = val;
        }
    }
}

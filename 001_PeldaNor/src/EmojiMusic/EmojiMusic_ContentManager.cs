/*
 * Loads cover images and audio for playlists and tracks, keeps a file cache on disk and reports
 * results through two static events. An image request first checks the local file. If there is
 * none, a coroutine downloads it with WWW, saves the texture as a JPG at the cache path and, if
 * given one, sets the sprite on a UI Image, using a fallback sprite on failure. Audio downloads
 * write the raw bytes to the given path, and a playlist download fetches its tracks one after
 * another. Every coroutine runs on the singleton instance, so that object must be active for
 * downloads to progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TaltaZo;
using UnityEngine.Networking;

namespace EmojiMusic
{
    /// <summary>
    /// One type serves both events: completion uses url, success and error, and progress uses url
    /// and progress.
    /// </summary>
    public class ContentManagerArgs : EventArgs
    {
        public bool success;
        public float progress;
        public string url;
        public string error;

        public ContentManagerArgs(string _url, bool _success, string _error = "")
        {
            url = _url;
            success = _success;
            error = _error;
        }

        /// <summary>
        /// Progress form: success stays false and error stays null, so listeners should read only
        /// progress from it.
        /// </summary>
        public ContentManagerArgs(string _url, float _progress)
        {
            url = _url;
            progress = _progress;
        }
    }

    public class EmojiMusic_ContentManager : Singleton<EmojiMusic_ContentManager>
    {
        public static event EventHandler<EventArgs> OnDownloading;
        public static event EventHandler<EventArgs> OnDownloadFinish;

        #region EVENTS
        /// <summary>
        /// Skips the call when no handler is subscribed, and always passes the singleton instance
        /// as the sender.
        /// </summary>
        static void RunEvent(EventHandler<EventArgs> evt, EventArgs args)
        {
            if (evt != null)
                evt(EmojiMusic_ContentManager.instance, args);
        }
        #endregion

        #region ALBUMS
        public bool IsFileCached(string path)
        {
            if (File.Exists(path))
                return true;

            return false;
        }

        /// <summary>
        /// Lookup order: bundled default artwork matched by the URL's file name, then the cached
        /// file, then a download that also fills the cache for next time.
        /// </summary>
        public void SetImage(EmojiMusic_Playlist playlist, UnityEngine.UI.Image _destiny)
        {
            if (playlist == null || _destiny == null)
                return;

            var defaultSprite = EmojiMusic_DataManager.GetDefaultArtWork(playlist.GetImageURLName());
            if (defaultSprite != null)
            {
                _destiny.overrideSprite = defaultSprite;
                return;
            }

            var localPath = playlist.GetImageLocalPath();
            Sprite thumbnail;
            // LoadImageFromFile is only tried when the file exists, and a corrupt file also falls
            // through to a fresh download.
            if (IsFileCached(localPath) && LoadImageFromFile(localPath, out thumbnail))
            {
                _destiny.overrideSprite = thumbnail;
            }
            else
            {
                StartCoroutine(LoadImageFromURL(playlist.GetImageURL(), localPath, _destiny));
            }
        }
        
        /// <summary>
        /// Unlike the playlist overload there is no bundled-artwork lookup, and a failed download
        /// shows the playlist cover instead of the global default.
        /// </summary>
        public void SetImage(EmojiMusic_Track track, Sprite playlistCover, UnityEngine.UI.Image _destiny)
        {
            if (track == null || _destiny == null)
                return;

            var localPath = track.GetImageLocalPath();
            Sprite thumbnail;
            if (IsFileCached(localPath) && LoadImageFromFile(localPath, out thumbnail))
            {
                _destiny.overrideSprite = thumbnail;
            }
            else
            {
                StartCoroutine(LoadImageFromURL(track.GetImageURL(), localPath, _destiny, playlistCover));
            }
        }
        
        /// <summary>
        /// Fills the cache only: with a null destination the coroutine just saves the file and
        /// raises OnDownloadFinish.
        /// </summary>
        public void DownloadImage(string url, string localPath)
        {
            if (IsFileCached(localPath))
                return;
            else
                StartCoroutine(LoadImageFromURL(url, localPath, null));
        }

        public bool LoadImageFromFile(string path, out Sprite sp)
        {
            bool ret = false;
            sp = null;

            byte[] bytes = null;
            try
            {
                bytes = File.ReadAllBytes(path);

                // The 2x2 size is a placeholder, because LoadImage resizes the texture to the
                // decoded image.
                Texture2D tex = new Texture2D(2, 2);
                // Any failure, whether a missing file, an IO error or undecodable bytes, yields
                // false with sp left null.
                if (tex.LoadImage(bytes) && tex != null && tex.width > 0)
                {
                    sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    ret = true;
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        public void SaveImageToFile(Texture2D image, string localPath)
        {
            try
            {
                // Re-encodes as JPG whatever the source format was; write errors are swallowed, so
                // a failed save only means the next request downloads again.
                var bytes = image.EncodeToJPG();
                File.WriteAllBytes(localPath, bytes);
            }
            catch (Exception)
            {
                
            }

            Resources.UnloadUnusedAssets();
        }

        IEnumerator LoadImageFromURL(string url, string localPath, UnityEngine.UI.Image _destiny, Sprite defaultSprite = null)
        {
            // Data flow: wait with a timeout, then on success save to the cache, set the sprite
            // and report, otherwise log and report failure.
            WWW www = new WWW(url);
            Debug.Log("Loading IMG: " + url);

            float timer = 0;
            float timeOut = 5.0f;
            bool failed = false;

            // The timer counts waits, not real time: it gains 0.1 per 0.1 s wait, so the loop
            // gives up after roughly fifty waits, about five seconds.
            while (!www.isDone)
            {
                if (timer > timeOut)
                {
                    failed = true;
                    break;
                }

                timer += 0.1f;

                yield return new WaitForSeconds(0.1f);
            }

            // A timeout only logs; unlike the other failure paths it raises no OnDownloadFinish.
            if(failed)
            {
                www.Dispose();

                Log.AddToLog("DataManager", "LoadElements_Coroutine", "WWW Download Failed", null, url);
            }
            else
            {
                if (www != null)
                {
                    if (www.error == null)
                    {
                        if (www.texture != null && www.texture.width > 0)
                        {
                            SaveImageToFile(www.texture, localPath);

                            if (_destiny != null)
                                _destiny.overrideSprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));

                            RunEvent(OnDownloadFinish, new ContentManagerArgs(url, true));
                        }
                        else
                        {
                            RunEvent(OnDownloadFinish, new ContentManagerArgs(url, false, "www.texture == null || www.texture.width <= 0"));

                            Log.AddToLog("DataManager", "LoadElements_Coroutine", "www.texture == null || www.texture.width <= 0", null, url);

                            failed = true;
                        }
                    }
                    else
                    {
                        RunEvent(OnDownloadFinish, new ContentManagerArgs(url, false, "www.error - " + www.error));

                        Log.AddToLog("DataManager", "LoadElements_Coroutine", "www.error - " + www.error, null, url);

                        failed = true;
                    }
                }
                else
                {
                    RunEvent(OnDownloadFinish, new ContentManagerArgs(url, false, "www == null"));

                    Log.AddToLog("DataManager", "LoadElements_Coroutine", "www == null", null, url);

                    failed = true;
                }
            }

            // Any failure, timeout included, puts the fallback on the UI Image: the caller's
            // sprite, or the data manager's default artwork when none was given.
            if (failed && _destiny != null)
            {
                _destiny.overrideSprite = (defaultSprite == null) ? EmojiMusic_DataManager.instance.defaultArtwork : defaultSprite;
            }
        }
        #endregion

        #region PLAYLISTS
        public void DownloadPlaylist(EmojiMusic_Playlist playlist)
        {
            StartCoroutine(DownloadPlaylist_routine(playlist));
        }

        /// <summary>
        /// Tracks download one at a time, and each one is fetched again even if it is already on
        /// disk.
        /// </summary>
        IEnumerator DownloadPlaylist_routine(EmojiMusic_Playlist playlist)
        {
            int i = 0;
            foreach (EmojiMusic_Track t in playlist.tracks)
            {
                yield return DownloadMusic_routine(t.GetAudioURL(), t.GetTrackLocalPath());

                // Post-increment reports the count before the finished track, so four tracks give
                // 0, 0.25, 0.5 and 0.75, and the finish event follows instead of a 1.0 step.
                RunEvent(OnDownloading, new ContentManagerArgs(playlist.tracklistID, (float)(i++) / playlist.tracks.Count));
            }

            // Reports success keyed by tracklistID whatever happened to each track, and it is also
            // the only event for an empty list. Per-track events are keyed by URL, so listeners
            // tell them apart by url.
            RunEvent(OnDownloadFinish, new ContentManagerArgs(playlist.tracklistID, true));
        }
        #endregion

        #region TRACKS
        public void DownloadMusic(string url, string localPath)
        {
            this.StartCoroutine(DownloadMusic_routine(url, localPath));
        }

        /// <summary>
        /// No timeout here: the routine waits until WWW finishes, raising a progress event every
        /// 0.1 s.
        /// </summary>
        IEnumerator DownloadMusic_routine(string url, string localPath)
        {
            WWW www = new WWW(url);

            while (!www.isDone)
            {
                yield return new WaitForSeconds(0.1f);

                RunEvent(OnDownloading, new ContentManagerArgs(url, www.progress));
            }

            if (www.error == null)
            {
                try
                {
                    // Writes the raw response bytes unchanged to the path from GetTrackLocalPath.
                    File.WriteAllBytes(localPath, www.bytes);

                    RunEvent(OnDownloadFinish, new ContentManagerArgs(url, true));
                }
                catch (Exception)
                {
                    RunEvent(OnDownloadFinish, new ContentManagerArgs(url, false, "FILE IO"));
                }
            }
            else
            {
                RunEvent(OnDownloadFinish, new ContentManagerArgs(url, false, www.error));
            }
        }
        #endregion
    }
}

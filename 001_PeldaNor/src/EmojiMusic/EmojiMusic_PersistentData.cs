/*
 * Holds the app's saved playlist and track data and keeps it in step with server results.
 * AddPlaylists merges a server playlist list into the stored list: it updates matching entries in
 * place, drops entries the server no longer lists and sorts by symerexIndex. UpdateTracks rebuilds
 * a playlist's tracks from a tracklist response. Each playlist and track derives its cache paths
 * from its IDs and cover URL, and asks EmojiMusic_ContentManager to load or download covers and
 * audio into them. Unlock state is a timestamp that is also kept as a string, and a playlist
 * counts as unlocked until Macros.MAX_TIME has passed since it.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using TaltaZo;
using System.Linq;

namespace EmojiMusic
{
    /// <summary>
    /// The serialized root; lists start empty so a new instance can be queried without null checks.
    /// </summary>
    [Serializable]
    public class EmojiMusic_PersistentData
    {
        public string version = "0.2";
        public string tempUserID = "";
        public List<EmojiMusic_Playlist> playlists = new List<EmojiMusic_Playlist>();
        
        public List<string> usedQrCodes = new List<string>();

        public int GetPlaylistCount()
        {
            if (playlists == null)
                return 0;

            return playlists.Count;
        }

        public void AddPlaylists(EmojiMusic.COM.Playlists.RootObject root)
        {
            if (root == null)
                return;

            if (root.result == null)
                return;

            if (root.result.list == null)
                return;

            // Iterates list.count, not hits.Length, so the server's count is relied on to match
            // the hits array.
            for (int i = 0; i < root.result.list.count; i++)
            {
                var newPlaylist = root.result.list.hits[i].playlist;

                AddPlaylist(root.result.list.hits[i]._id, newPlaylist);
            }

            // Remove playlist that no longer exist upon sync with server
            var deletePlaylists = new List<EmojiMusic_Playlist>();
            // A stored playlist survives only if its tracklistID equals some hit's _id. For
            // example, stored IDs A, B, C against hits A, C remove B.
            for (int i = 0; i < playlists.Count; i++)
            {
                var foundPl = false;
                for (int j = 0; j < root.result.list.count && !foundPl; j++)
                {
                    if (playlists[i].tracklistID == root.result.list.hits[j]._id)
                    {   
                        foundPl = true;
                    }
                }
                if (!foundPl)
                    deletePlaylists.Add(playlists[i]);
            }

            // Removal happens after the scan so the list is not changed while it is being indexed.
            foreach(var playlist in deletePlaylists)
                playlists.Remove(playlist);

            OrderPlaylists();
        }

        void OrderPlaylists()
        {
            // OrderBy is a stable sort, so playlists with equal symerexIndex keep their previous
            // relative order.
            var orderedPls = playlists.OrderBy(o => o.symerexIndex).ToList();
            playlists.Clear();
            playlists.AddRange(orderedPls);
        }

        /// <summary>
        /// Updating in place keeps each stored EmojiMusic_Playlist object, so its tracks and unlock
        /// time carry over across syncs.
        /// </summary>
        void AddPlaylist(string _id, EmojiMusic.COM.Playlists.Playlist pl)
        {
            var found = false;
            foreach (var myList in playlists)
            { 
                if (myList.playlist == null || myList.playlist.id == pl.id)
                {
                    myList.UpdatePlaylist(_id, pl);
                    found = true;

                    playlists.IndexOf(myList);
                }
            }

            if (!found)
            {
                var newPlaylist = new EmojiMusic_Playlist();
                newPlaylist.UpdatePlaylist(_id, pl);
                playlists.Add(newPlaylist);

                playlists.IndexOf(newPlaylist);
            }
        }

        #region CLASS QUERIES
        /// <summary>
        /// Matches the server playlist id, not tracklistID; the two lookups below match
        /// tracklistID, the int overload comparing its decimal string.
        /// </summary>
        public EmojiMusic_Playlist GetPlaylist(int id)
        {
            foreach (var pl in playlists)
                if (pl.playlist.id == id)
                    return pl;

            return null;
        }

        public EmojiMusic_Playlist GetPlaylistTracklistId(string id)
        {
            foreach (var pl in playlists)
                if (pl.tracklistID == id)
                    return pl;

            return null;
        }

        public EmojiMusic_Playlist GetPlaylistTracklistId(int id)
        {
            foreach (var pl in playlists)
                if (pl.tracklistID == id.ToString())
                    return pl;

            return null;
        }
        #endregion

        #region DEBUG
        /// <summary>
        /// Debug dump; it also checks the disk for each track's cached thumbnail.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            str += "Playlists (" + playlists.Count + ")";

            for (int i = 0; i < playlists.Count; i++)
            {
                str += "\n\t" + playlists[i].playlist.title + " (" + playlists[i].tracks.Count + ")";

                for (int j = 0; j < playlists[i].tracks.Count; j++)
                {
                    str += "\n\t\t" + playlists[i].tracks[j].track.title + " (" + playlists[i].tracks[j].track.artistName + ") [Thumbnail: " + (EmojiMusic_ContentManager.instance.IsFileCached(playlists[i].tracks[j].GetImageLocalPath()) ).ToString() + "]";
                }
            }

            return str;
        }
        #endregion
    }



    /// <summary>
    /// One stored playlist: server metadata, tracklistID as the cache and lookup key, a sort key,
    /// unlock time and tracks.
    /// </summary>
    [Serializable]
    public class EmojiMusic_Playlist
    {
        public string tracklistID;
        public EmojiMusic.COM.Playlists.Playlist playlist;
        public int symerexIndex;
        /// <summary>
        /// Unity's serializer does not store DateTime, so after loading this field holds the 1971
        /// initializer and IsUnlocked restores the real value from unlockedTimeString.
        /// </summary>
        public DateTime unlockedTime = new DateTime(1971,1,1);

        [SerializeField]
        private string unlockedTimeString = "";
        
        /// <summary>
        /// Not serialized, so it is filled lazily by GetCover after each load.
        /// </summary>
        private Sprite thumbnail;

        public List<EmojiMusic_Track> tracks = new List<EmojiMusic_Track>();

        public void UpdatePlaylist(string _id, EmojiMusic.COM.Playlists.Playlist newPlaylist)
        {
            this.tracklistID = _id;

            // When an object already exists, fields are copied into it instead of replacing it, so
            // other references to it see the new values.
            if (playlist == null)
                this.playlist = newPlaylist;
            else
            {
                playlist.id = newPlaylist.id;
                playlist.title = newPlaylist.title;
                playlist.territory = newPlaylist.territory;

                playlist.coverImageUrls.Clear();
                for (int i = 0; i < newPlaylist.coverImageUrls.Count; i++)
                    playlist.coverImageUrls.Add(newPlaylist.coverImageUrls[i]);
            }

            // Fix to detect symerex, maybe a better way to handle this will appear
            for(int i=0; i < Macros.playlists.Count; i++) {
                // First matching key wins; if none matches, symerexIndex keeps its earlier value (0
                // for a new playlist).
                if(playlist.title.Contains(Macros.playlists[i].Key)) {
                    this.symerexIndex = Macros.playlists[i].Value;
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the track list from scratch. Each track gets the current unlock state, which
        /// decides whether its cover downloads now.
        /// </summary>
        public void UpdateTracks(EmojiMusic.COM.Tracklist.Playlist playlist, string _playlistID)
        {
            this.tracks.Clear();
            for (int i = 0; i < playlist.tracks.Count(); i++)
            {
                var newTrack = new EmojiMusic_Track();
                newTrack.UpdateTrack(playlist.tracks[i], _playlistID, IsUnlocked());
                this.tracks.Add(newTrack);
            }
        }

        #region CLASS QUERIES
        public string GetName()
        {
            return playlist.title;
        }

        /// <summary>
        /// The sprite is cached after the first successful file load. Until then every call retries
        /// the file, starts a download and returns the default artwork.
        /// </summary>
        public Sprite GetCover()
        {
            var localPath = GetImageLocalPath();
            if (thumbnail == null && !EmojiMusic_ContentManager.instance.LoadImageFromFile(localPath, out thumbnail))
            {
                EmojiMusic_ContentManager.instance.DownloadImage(GetImageURL(), localPath);
                return EmojiMusic_DataManager.instance.defaultArtwork;
            }

            return thumbnail;
        }

        public void DownloadPlaylist()
        {
            EmojiMusic_ContentManager.instance.DownloadPlaylist(this);
        }

        /// <summary>
        /// Updates both fields together so the string copy survives serialization.
        /// </summary>
        public void SetTime(DateTime t)
        {
            unlockedTime = t; 
            unlockedTimeString = unlockedTime.ToString();
        }
        
        /// <summary>
        /// Restoring the time: the 1971 year marks a value never set or lost on load. An empty
        /// string means never unlocked and becomes 1970; otherwise the saved string is parsed.
        /// </summary>
        public bool IsUnlocked()
        {
            // Set time
            if (unlockedTime.Year == 1971) 
            {
                if (unlockedTimeString == "")
                {
                    unlockedTime = new DateTime(1970, 1, 1);
                    unlockedTimeString = unlockedTime.ToString();
                }
                else
                {
                    unlockedTime = DateTime.Parse(unlockedTimeString);
                }
            }

            DateTime current = DateTime.Now;
            current = current.ToUniversalTime();

            TimeSpan span = current.Subtract (unlockedTime);

            // Unlocked while less than MAX_TIME has passed since unlockedTime.
            return span.TotalSeconds < Macros.MAX_TIME.TotalSeconds;
        }

        public string GetImageURL()
        {
            if (playlist.coverImageUrls == null || playlist.coverImageUrls.Count == 0)
                return "";

            return playlist.coverImageUrls[0];
        }

        /// <summary>
        /// Example: "a/b/cover.jpg" splits into a, b and cover.jpg, then into cover and jpg, so the
        /// result is "cover". A URL with no separator, or a name with more than one dot such as
        /// "x.y.jpg", gives "".
        /// </summary>
        public string GetImageURLName()
        {
            var fullURL = GetImageURL();

            string[] url = fullURL.Split(new string[] { @"\", @"/" }, StringSplitOptions.RemoveEmptyEntries);
            if (url.Length > 1)
            {
                string[] imageName = url[url.Length - 1].Split(new string[] { @"." }, StringSplitOptions.RemoveEmptyEntries);
                if (imageName.Length == 2)
                {
                    return imageName[0];
                }
            }

            return "";
        }

        /// <summary>
        /// Cache key is tracklistID + "_" + image name in the shared artwork folder; tracks use the
        /// same pattern with their playlistID.
        /// </summary>
        public string GetImageLocalPath()
        {
            return Path.Combine(EmojiMusic_DataManager.artworkFolder, tracklistID + "_" + GetImageURLName());
        }

        /// <summary>
        /// Out-of-range indexes return null instead of throwing.
        /// </summary>
        public EmojiMusic_Track GetTrack(int index)
        {
            if (index < 0 || index >= tracks.Count)
                return null;

            return tracks[index];
        }

        /// <summary>
        /// True when any single track file is on disk, not only when every track is.
        /// </summary>
        public bool IsAvalilableOffline()
        {
            for (int i = 0; i < tracks.Count; i++)
                if (tracks[i].IsAvailableOffline())
                    return true;

            return false;
        }

        public string GetTrackingName()
        {
            return GetName() + " - " + tracklistID;
        }
        #endregion
    }



    /// <summary>
    /// One stored track: server track data plus the ID of the playlist whose cover-cache key it
    /// shares.
    /// </summary>
    [Serializable]
    public class EmojiMusic_Track
    {
        public string playlistID;
        public EmojiMusic.COM.Tracklist.Track track;

        public void UpdateTrack(EmojiMusic.COM.Tracklist.Track _track, string _playlistID, bool isUnlocked)
        {
            // A new track keeps the server object as is, cover URL included; GetImageURL and
            // DownloadCover still apply the "_50." to "_200." rewrite when reading it.
            if (track == null)
                track = _track;
            else
            {
                track.cover = _track.cover.Replace("_50.", "_200.");
                track.sevenDigitalTrackIdentifier = _track.sevenDigitalTrackIdentifier;
                track.playlist_id = _track.playlist_id;
                track.artistName = _track.artistName;
                track.releaseTitle = _track.releaseTitle;
                track.position = _track.position;
                track.id = _track.id;
                track.title = _track.title;
                track.audioUrl = _track.audioUrl;
            }

            this.playlistID = _playlistID;
            
            // Covers of locked playlists are not fetched here.
            if (isUnlocked)
                this.DownloadCover();
        }

        /// <summary>
        /// This overload always downloads the cover and copies every field, creating the track
        /// object if needed.
        /// </summary>
        public void UpdateTrack(EmojiMusic.COM.DownloadTrack.Track _track, string _playlistID)
        {
            if (track == null)
                track = new EmojiMusic.COM.Tracklist.Track();

            track.cover = _track.cover.Replace("_50.", "_200.");
            track.sevenDigitalTrackIdentifier = _track.sevenDigitalTrackIdentifier;
            track.playlist_id = _track.playlist_id;
            track.artistName = _track.artistName;
            track.releaseTitle = _track.releaseTitle;
            track.position = _track.position;
            track.id = _track.id;
            track.title = _track.title;
            track.audioUrl = _track.audioUrl;

            this.playlistID = _playlistID;
            this.DownloadCover();
        }

        private void DownloadCover()
        {
            EmojiMusic_ContentManager.instance.DownloadImage(track.cover.Replace("_50.", "_200."), GetImageLocalPath());
        }

        public void DownloadMusic()
        {
            EmojiMusic_ContentManager.instance.DownloadMusic(GetAudioURL(), GetTrackLocalPath());
        }

        #region CLASS QUERIES
        /// <summary>
        /// The file name is the track id times 42. For example, id 10 gives "420" in the music
        /// folder, with no extension.
        /// </summary>
        public string GetTrackLocalPath()
        {
            return Path.Combine(EmojiMusic_DataManager.musicFolder, (track.id * 42).ToString());
        }

        public string GetAudioURL()
        {
            if (track == null)
                return "";

            return track.audioUrl;
        }

        public string GetImageURL()
        {
            if (track == null)
                return "";

            // Example: "x_50.jpg" becomes "x_200.jpg"; URLs without "_50." are returned unchanged.
            return track.cover.Replace("_50.", "_200.");
        }

        /// <summary>
        /// Parses the raw cover URL, so it gives the same name before and after the size rewrite;
        /// see the playlist version for the rules.
        /// </summary>
        public string GetImageURLName()
        {
            if (track == null)
                return "";

            string[] url = track.cover.Split(new string[] { @"\", @"/" }, StringSplitOptions.RemoveEmptyEntries);
            if (url.Length > 1)
            {
                string[] imageName = url[url.Length - 1].Split(new string[] { @"." }, StringSplitOptions.RemoveEmptyEntries);
                if (imageName.Length == 2)
                {
                    return imageName[0];
                }
            }

            return "";
        }

        public string GetImageLocalPath()
        {
            return Path.Combine(EmojiMusic_DataManager.artworkFolder, playlistID + "_" + GetImageURLName());
        }

        /// <summary>
        /// Exceptions from building the path or checking the file count as not available and are
        /// logged.
        /// </summary>
        public bool IsAvailableOffline()
        {
            bool result = false;

            try
            {
                result = File.Exists(GetTrackLocalPath());
            }
            catch (Exception e)
            {
                result = false;
                Log.Warning("Ex: " + e.ToString());
            }

            return result;
        }

        public bool IsImageOffline()
        {
            bool result = false;

            try
            {
                result = File.Exists(GetImageLocalPath());
            }
            catch (Exception)
            {
                result = false;
            }


            return result;
        }
        #endregion
    }
}

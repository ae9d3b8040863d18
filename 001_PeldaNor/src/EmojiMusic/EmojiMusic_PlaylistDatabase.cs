/*
 * Serves a ScriptableObject asset holding a list of PlaylistInfo entries, each with a name, cover
 * sprite, folder, track names and an unlock flag. Unlock state is looked up by position in that
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

// This class returns the (hardcoded) sample playlists
// Sample playlist information are defined in SO inspector of this game

namespace EmojiMusic
{
    [CreateAssetMenu(fileName = "PlaylistDB", menuName = "EmojiMusic/Playlist Database")]
    public class EmojiMusic_PlaylistDatabase : SingletonScriptableObject<EmojiMusic_PlaylistDatabase>, EmojiMusic_DataInterface
    {
        public string playlistRootFolder;

        public List<PlaylistInfo> playlists;

        // EmojiMusic_DataInterface

        public bool IsPlaylistUnlocked(int index)
        {
            // Indexes outside the list count as locked, so an empty list reports every playlist as
            // locked.
            if (index < 0 || index >= playlists.Count)
                return false;

            return playlists[index].unlocked;
        }
    }



    [System.Serializable]
    public class PlaylistInfo
    {
        public int index;
        public string name;
        public UnityEngine.Sprite cover;
        public string folder;
        public List<string> trackName;
        public List<string> tracks;

        /// <summary>
        /// Here unlocking is a plain flag: IsUnlocked reads it, and unlockedTime is never
        /// consulted.
        /// </summary>
        public bool unlocked = true;
        public DateTime unlockedTime = new DateTime(1970, 1, 1);

        public bool IsUnlocked()
        {
            return unlocked;
        }

        public string GetName()
        {
            return name;
        }

        public bool IsAvalilableOffline()
        {
            // Always true; these entries never report themselves as needing a download.
            return true;
        }
    }




}

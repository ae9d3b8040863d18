/*
 * Stores which emojis a child has unlocked, as JSON in a per-child file under the app's persistent
 * data folder. Create loads that file, or starts a new record with "Happy" unlocked. Every
 * UnlockEmoji writes the file again straight away. The child ID is serialized too, and Create
 * overwrites it with the requested ID after loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Emoji {
    [Serializable]
    public class EmojiPersistentData {

        [SerializeField]
        private List<string> _UnlockedEmojiList;

        /// <summary>
        /// Joined with persistentDataPath, the child ID and ".json"; for ID "7" the path ends in
        /// /Emoji/PersistentData7.json.
        /// </summary>
        private const string Filename = "/Emoji/PersistentData";

        [SerializeField]
        private string _childID;

        public void Save() {
            string json = JsonUtility.ToJson(this);
            string fullPath = Application.persistentDataPath + Filename + _childID + ".json";
            Debug.LogError("Saving: "+json+" Saved to: "+ fullPath);
            File.WriteAllText(fullPath, json);
        }

        private EmojiPersistentData(string childID) {
            this._childID = childID;
        }

        public static EmojiPersistentData Create(string childID) {
            string fileContentsAsString = "";
            // The Emoji folder must exist before Save writes into it, because File.WriteAllText
            // does not create directories.
            if (!Directory.Exists(Application.persistentDataPath + "/Emoji")) {
                Directory.CreateDirectory(Application.persistentDataPath + "/Emoji");
            }
            string fullPath = Application.persistentDataPath + Filename + childID + ".json";

            if (File.Exists(fullPath)) {
                fileContentsAsString = File.ReadAllText(fullPath);
            }
            Debug.LogError("Emoji saved json: " + fileContentsAsString);

            EmojiPersistentData savedData = JsonUtility.FromJson<EmojiPersistentData>(fileContentsAsString);
            // A null parse result starts a new record, and unlocking "Happy" also saves it to
            // disk.
            if (savedData == null) {
                savedData = new EmojiPersistentData(childID);
                savedData.UnlockEmoji("Happy");
            } else {
                // The loaded ID is replaced with the requested one, so later saves go to this
                // child's file.
                savedData.SetChildID(childID);
            }
            return savedData;
        }

        public void UnlockEmoji(string eName) {

            if (_UnlockedEmojiList == null) {
                _UnlockedEmojiList = new List<string>();
                _UnlockedEmojiList.Add(eName);
            } else {
                // Find returns null when nothing matches, so the name is added only if it is not
                // already listed; duplicates are never stored.
                if (string.IsNullOrEmpty(_UnlockedEmojiList.Find(x => x.Equals(eName)))) {
                    _UnlockedEmojiList.Add(eName);
                }
            }
            // Saves even when the name was already present.
            Save();
        }

        public bool IsUnlocked(string eName) {
            if (_UnlockedEmojiList == null) {
                // A record without a list gets "Happy" unlocked and saved before the lookup, so
                // the lookup never reads a null list.
                UnlockEmoji("Happy");
            }
            return _UnlockedEmojiList.FindIndex(x => x.Equals(eName)) >= 0;
        }

        public void SetChildID(string childID) {
            this._childID = childID;
        }
    }

}

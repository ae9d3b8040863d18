/*
 * Keeps the user's saved shelf stories and avatar in memory and persists them as JSON in a db.json
 * file inside the given directory. The constructor loads the file at once; SaveStory and
 * RemoveStory change only the in-memory list, so SaveToDisk has to be called for changes to
 * survive.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PeldaNor
{
    ///Content that will be written to <see cref="StoryMakersDatabase.StoragePath"/>
    [System.Serializable]
    internal class StoryMakersDatabaseContent
    {
        ///Stores the stories the user saved to the Shelf
        public List<StoryMakersCreatedStory> Stories;

        ///Stores the avatar created by the user.
        public StoryMakersAvatar CurrentAvatar;

    }

    public class StoryMakersDatabase
    {
        public StoryMakersAvatar CurrentAvatar
        {
            get
            {
                // An avatar whose ImageDatabaseIndex is still -1, the field's default, counts as
                // undefined and is reported as null.
                var avatar = _content.CurrentAvatar;
                if (avatar.ImageDatabaseIndex != -1)
                {
                    return avatar;
                }

                return null;
            }
            set
            {
                _content.CurrentAvatar = value;
            }
        }

        public StoryMakersDatabase(string storageDirectoryPath)
        {
            _storageDirectoryPath = storageDirectoryPath;
            LoadFromDisk();
        }
        
        public void SaveStory(StoryMakersCreatedStory story)
        {
            _content.Stories.Add(story);
        }

        public void RemoveStory(StoryMakersCreatedStory story)
        {
            // Removes the first entry equal to story under List equality; a story not in the list
            // is ignored.
            var index = _content.Stories.IndexOf(story);
            if (index < 0) return;
            _content.Stories.RemoveAt(index);
        }

        public List<StoryMakersCreatedStory> Stories => _content.Stories;

        private StoryMakersDatabaseContent _content;

        private readonly string _storageDirectoryPath;
        private string StoragePath => Path.Combine(_storageDirectoryPath, "db.json");

        void LoadFromDisk()
        {
            // With no file yet, an empty JSON object is parsed, so the content starts from the
            // defaults JsonUtility produces.
            string json = "{}";

            if (File.Exists(StoragePath))
            {
                json = File.ReadAllText(StoragePath);
            }
            
            _content = JsonUtility.FromJson<StoryMakersDatabaseContent>(json);
        }

        public void SaveToDisk()
        {
            // Overwrites the whole file with the current content.
            File.WriteAllText(StoragePath, JsonUtility.ToJson(_content));
        }
    }
}

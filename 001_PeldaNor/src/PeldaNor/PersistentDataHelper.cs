/*
 * Saves a subclass's serialized fields as JSON under the app's persistent data folder and loads
 * them back, falling back to a fresh default instance when no file exists.
 */
using System;
using System.IO;
using UnityEngine;

namespace PeldaNor
{
    [Serializable]
    public class PersistentDataHelper<T> where T : PersistentDataHelper<T>, new()
    {
        public string FilePath { get; private set; }
        protected PersistentDataHelper() { }
        public void SetFilePath(string folderName, string fileName)
        {
            FilePath = Application.persistentDataPath + "/" + folderName + "/" + fileName + ".json";
            Directory.CreateDirectory(Application.persistentDataPath + "/" + folderName + "/");
        }

        public virtual void Save()
        {
            var json = JsonUtility.ToJson(this);
            File.WriteAllText(FilePath, json);
        }

        public static T Load(string folderName, string fileName)
        {
            T data;
            var path = Application.persistentDataPath + "/" + folderName + "/" + fileName + ".json";
            if (File.Exists(path))
            {
                data = JsonUtility.FromJson<T>(File.ReadAllText(path));
            }
            else
            {
                data = new T();
            }
            // JsonUtility writes fields, not the FilePath property, so the path is set again after
            // every load; for example folder "Profile" and file "Stats" give
            // persistentDataPath/Profile/Stats.json, and that folder is created so Save can write.
            data.SetFilePath(folderName, fileName);
            return data;
        }
    }
}

/*
 * Keeps the ids of viewed catalog items in a JSON file, catalog_viewed_items.json, under a given
 * folder. The in-memory record exists only after LoadFromDisk or CreateDatabase; until then
 * ViewedItems is null. MarkItemViewed adds each id only once and writes the whole record to disk
 * at once. It does nothing while no file exists on disk yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

namespace PeldaNor.NewContent
{
    public class NewContentDatabase
    {
        private NewContentDataSerialized _Data;
        private string _StoragePath;

        private const string DB_NAME = "catalog_viewed_items.json";

        public NewContentDatabase(string storagePath)
        {
            SetStoragePath(storagePath);
        }

        public bool StorageExistsInDisk
        {
            get
            {
                return StoragePathProvider.CheckIfStorageExists(_StoragePath);
            }
        }

        public List<int> ViewedItems
        {
            get
            {
                return _Data?.ViewedItems;
            }
        }


        public void SetStoragePath(string storagePath)
        {
            // The argument is a folder and the file name is appended to it, so changing it later
            // moves both reads and writes.
            _StoragePath = Path.Combine(storagePath, DB_NAME);
        }

        public void MarkItemViewed(int itemId)
        {
            if (!StorageExistsInDisk)
            {
                return;
            }

            if (!_Data.ViewedItems.Contains(itemId))
            {
                _Data.ViewedItems.Add(itemId);
                SaveToDisk();
            }
        }

        public void SaveToDisk()
        {
            string json = JsonUtility.ToJson(_Data);
            File.WriteAllText(_StoragePath, json);
        }

        public void LoadFromDisk()
        {
            // A missing file loads as an empty JSON object instead of failing.
            string stringData = "{}";
            if (File.Exists(_StoragePath))
            {
                stringData = File.ReadAllText(_StoragePath);
            }
            _Data = JsonUtility.FromJson<NewContentDataSerialized>(stringData);
        }

        /// <summary>
        /// Builds an empty record in memory only; nothing is written until SaveToDisk, and
        /// MarkItemViewed stays a no-op until then.
        /// </summary>
        public void CreateDatabase()
        {
            _Data = new NewContentDataSerialized();
            _Data.ViewedItems = new List<int>();
        }
    }

    [Serializable]
    public class NewContentDataSerialized
    {
        public List<int> ViewedItems;

        public NewContentDataSerialized()
        {
            ViewedItems = new List<int>();
        }
    }
}

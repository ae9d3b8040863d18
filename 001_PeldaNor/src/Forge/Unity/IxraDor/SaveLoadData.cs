/*
 * Saves and restores a tree of objects as a flat list of JSON strings. SaveData recurses through
 * children before adding the object itself, so children come before their parent. LoadData parses
 * each string only to read its id, finds the object with that id anywhere in the tree, and
 * overwrites its fields in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    [Serializable]
    public abstract class SaveLoadData
    {
        [SerializeField] private string id;

        public SaveLoadData(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// Subclasses return their child objects here; null marks a leaf.
        /// </summary>
        protected virtual List<SaveLoadData> GetSaveDataList()
        {
            return null;
        }

        public void SaveData(List<string> dataList)
        {
            if (GetSaveDataList() != null)
            {
                foreach (SaveLoadData saveObj in GetSaveDataList())
                {
                    saveObj.SaveData(dataList);
                }
            }
            
            // The id field is serialized because it has SerializeField, and LoadData matches on
            // it.
            dataList.Add(JsonUtility.ToJson(this));
        }

        /// <summary>
        /// Strings whose id matches no object in this tree are skipped.
        /// </summary>
        public void LoadData(Type classType, List<string> dataList)
        {
            foreach (string dataJson in dataList)
            {
                // This is the object of the current data.
                SaveLoadData saveJsonObj = (SaveLoadData) JsonUtility.FromJson(dataJson, classType);

                // Get the saved object by the id in case order is different.
                SaveLoadData savedObj = GetSaveById(saveJsonObj.id);

                // If object is found then overwrite it with current data.
                if (savedObj != null)
                {
                    JsonUtility.FromJsonOverwrite(dataJson, savedObj);
                }
            }
        }

        private SaveLoadData GetSaveById(string id)
        {
            if (GetSaveDataList() != null)
            {
                foreach (SaveLoadData saveObj in GetSaveDataList())
                {
                    // Children are searched before this object, so with duplicate ids the first
                    // match in depth-first order wins.
                    SaveLoadData found = saveObj.GetSaveById(id);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            
            if (this.id == id)
            {
                return this;
            }

            return null;
        }

        public string GetId()
        {
            return id;
        }
    }
}

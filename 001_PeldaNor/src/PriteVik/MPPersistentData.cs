/*
 * Keeps a list of unlocked drawing names and an id, stored as JSON in one file per id. Create
 * builds the path, loads the file if it exists, falls back to a new object when nothing loads, and
 * saves. UnlockDrawing saves on every call.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PriteVik
{
    [System.Serializable]
    public class MPPersistentData
    {
        private const string Filename = "PersistentData";

        [SerializeField]
        private List<string> _UnlockedDrawings;

        [SerializeField]
        private string ChildId;

        public string FilePath { get; protected set; }

        public void Save()
        {
            var json = JsonUtility.ToJson(this);
            System.IO.File.WriteAllText(FilePath, json);
        }

        public void Reset()
        {
            _UnlockedDrawings = new List<string>();
        }

        private MPPersistentData(string childID, string filePath)
        {
            ChildId = childID;
            FilePath = filePath;
        }

        public static MPPersistentData Create(string childID, string savePath)
        {
            var json = "";
            // Parts are joined without a separator, so savePath "save/" and id "7" give
            // "save/PersistentData7.json".
            var finalPath = savePath + Filename + childID + ".json";
            Debug.LogError("Setting BelnoTix save file: " + finalPath);
            if (System.IO.File.Exists(finalPath))
            {
                json = System.IO.File.ReadAllText(finalPath);
            }

            var data = JsonUtility.FromJson<MPPersistentData>(json);

            if (data == null)
            {
                data = new MPPersistentData(childID, finalPath);
            }
            else
            {
                // FilePath is not serialized, so a loaded object gets its path set here.
                data.FilePath = finalPath;
            }

            data.Save();

            return data;
        }

        public void UnlockDrawing(string dName)
        {
            if (_UnlockedDrawings == null)
            {
                _UnlockedDrawings = new List<string>();
            }

            // Duplicate names are not added again, but Save still runs.
            if (!_UnlockedDrawings.Contains(dName))
            {
                _UnlockedDrawings.Add(dName);
            }

            Save();
        }

        public bool IsDrawingUnlocked(string dName)
        {
            // The list can be null after loading or construction, so it is created on first use.
            if (_UnlockedDrawings == null)
            {
                _UnlockedDrawings = new List<string>();
            }

            return _UnlockedDrawings.Contains(dName);
        }
    }
}

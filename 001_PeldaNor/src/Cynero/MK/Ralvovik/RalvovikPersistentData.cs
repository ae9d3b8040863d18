/*
 * Loads and saves which professions are unlocked for one child, as JSON in a file named from the
 * child ID. Create reads the file into the static _Data shared by every instance and builds the
 * instance from the same text. Save writes only _Data back. So all instances read and write one
 * unlocked list, the one from the latest Create.
 */
using System.IO;
using UnityEngine;
using System.Linq;
using FluxUnity;

namespace Cynero.MK.Ralvovik
{
    [System.Serializable]
    public class RalvovikPersistentData
    {
        /// <summary>
        /// Static, so a second Create replaces the list seen by instances made earlier.
        /// </summary>
        private static RalvovikDataJson _Data;

        private const string FILE_NAME = "PersistentData";

        public string FilePath { get; protected set; }

        #region Save fields

        [SerializeField] private string _ChildId;

        #endregion

        #region Constructors

        public static RalvovikPersistentData Create(string childID, string savePath)
        {
            string json = "";
            // No separator is inserted: savePath "saves/" with ID "42" gives
            // "saves/PersistentData42.json", so savePath needs its trailing slash.
            string path = savePath + FILE_NAME + childID + ".json";
            _Data = new RalvovikDataJson();
            if (File.Exists(path))
            {
                json = File.ReadAllText(path);
                _Data = JsonUtility.FromJson<RalvovikDataJson>(json);
            }

            RalvovikPersistentData data = JsonUtility.FromJson<RalvovikPersistentData>(json);

            // A new save starts with Veterinary unlocked, and that call writes the file straight
            // away.
            if (data == null) //If this is a new save data, we initialize the values.
            {
                data = new RalvovikPersistentData(childID, path);
                data.UnlockRalvovik(RalvovikProfession.Veterinary);
            }
            else //If there is a save data, we still need to initialize some values.
            {
                data.FilePath = path;
            }

            return data;
        }


        private RalvovikPersistentData(string childID, string filePath)
        {
            _ChildId = childID;
            FilePath = filePath;
        }

        #endregion

        #region Methods

        #region Save process

        private void Save()
        {
            string json = JsonUtility.ToJson(_Data);
            File.WriteAllText(FilePath, json);
        }

        #endregion

        public void UnlockRalvovik(RalvovikProfession profession)
        {
            // Duplicates are skipped, yet Save runs on every call and rewrites the file.
            if (!_Data.UnlockedProfessionsList.Contains(profession))
            {
                _Data.UnlockedProfessionsList.Add(profession);
            }

            Save();
        }

        public bool IsUnlocked(RalvovikProfession profession)
        {
            // Fills _ChildId from the store when it is null; the unlock check itself uses only
            // _Data.
            if (_ChildId == null)
                _ChildId = FluxBaseMonoBehaviourStore<RalvovikStore>.Instance.ChildID;
            return _Data.UnlockedProfessionsList.Count(x => x == profession) > 0;
        }

        #endregion
    }
}

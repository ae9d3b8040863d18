/*
 * Save data for one child ID, written as JSON with JsonUtility: campaign level stars, unlocked
 * vehicle types and dates per QR code. Create loads the child's file or builds fresh data with
 * level 1 and the Muscle vehicle registered. Vehicle unlocks and QR registrations save at once,
 * while campaign changes wait for an explicit Save. The per-level ease counters are not
 * serialized, so they reset on every load.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GarneLia
{
    [System.Serializable]
    public class PersistentData
    {
        [SerializeField] private List<CampaignData> _campaignList;
        [SerializeField] private List<int> _VehicleList;
        [SerializeField] private List<QRUnlockData> _QRList;
        
        private const string Filename = "PersistentData";

        /// <summary>
        /// Serialized, so the child ID goes into the JSON. FilePath is an auto-property, so
        /// JsonUtility does not store it, and Create sets it after loading.
        /// </summary>
        [SerializeField] private string _childID;

        public string FilePath { get; protected set; }

        public void Save()
        {
            var json = JsonUtility.ToJson(this);
            
            File.WriteAllText(FilePath, json);
        }

        private PersistentData(string childID, string filePath)
        {
            _childID = childID;
            FilePath = filePath;
        }

        public static PersistentData Create(string childID, string savePath)
        {
            var saveText = "";
            // savePath is joined as is, so it needs its own trailing separator. For example,
            // "/data/" with child "7" gives "/data/PersistentData7.json".
            var filepath = savePath + Filename + childID + ".json";
            Debug.LogError("Setting MKCar save file: " + filepath);
            if (File.Exists(filepath))
            {
                saveText = File.ReadAllText(filepath);
            }

            var result = JsonUtility.FromJson<PersistentData>(saveText);

            if (result == null)
            {
                result = new PersistentData(childID, filepath);

                // Order matters: UnlockVehicle saves at once through the FilePath set by the
                // constructor, so the first file already holds the level 1 entry. A stars value of
                // -1 is the lowest RegisterCampaignLevel allows.
                result.RegisterCampaignLevel(1, -1);
                
                result.UnlockVehicle( VehicleType.Muscle);
            }
            else
            {
                result.FilePath = filepath;
            }

            return result;
        }

        public void SetFilePath(string filepath)
        {
            FilePath = filepath;
        }
        
        /// <summary>
        /// Finds the level's entry, adding one if missing, and raises its ease by one. Unlike
        /// RegisterCampaignLevel it does not create the list, and nothing is saved here.
        /// </summary>
        public void DecreasesCampaignDifficulty( int level)
        {
            CampaignData data = null;
            for ( var i = 0; i < _campaignList.Count; i++)
            {
                if ( _campaignList[i].Level == level)
                {
                    data = _campaignList[i];
                    break;
                }
            }

            if (data == null)
            {
                data = new CampaignData();
                data.Level = level;
                _campaignList.Add( data);
            }

            data.CurrentEase++;
        }
        
        /// <summary>
        /// Sets the level's ease to 0. A missing level gets a new entry, whose ease already starts
        /// at 0.
        /// </summary>
        public void ResetCampaignDifficulty( int level)
        {
            CampaignData data = null;
            for ( var i = 0; i < _campaignList.Count; i++)
            {
                if ( _campaignList[i].Level == level)
                {
                    data = _campaignList[i];
                    break;
                }
            }

            if (data == null)
            {
                data = new CampaignData();
                data.Level = level;
                _campaignList.Add( data);
                return;
            }
            
            data.CurrentEase = 0;
        }

        /// <summary>
        /// Creates the list on first use and the level's entry if missing, then overwrites its
        /// stars clamped to -1..3, so 5 is stored as 3. The caller must call Save for the change to
        /// reach disk.
        /// </summary>
        public CampaignData RegisterCampaignLevel( int level, int stars)
        {
            if (_campaignList == null)
            {
                _campaignList = new List<CampaignData>();
            }
            
            CampaignData data = null;
            for ( var i = 0; i < _campaignList.Count; i++)
            {
                if ( _campaignList[i].Level == level)
                {
                    data = _campaignList[i];
                    break;
                }
            }

            if (data == null)
            {
                data = new CampaignData();
                data.Level = level;
                _campaignList.Add( data);
            }

            data.Stars = Mathf.Clamp( stars, -1, 3);
            return data;
        }
        
        /// <summary>
        /// Vehicle types are stored as ints. A type already present is ignored without saving;
        /// otherwise it is added and the file written.
        /// </summary>
        public void UnlockVehicle( VehicleType fType)
        {
            if (_VehicleList == null)
            {
                _VehicleList = new List<int>();
                _VehicleList.Add( (int) fType);
                
                Save();
                return;
            }
            
            if ( !_VehicleList.Contains( (int)fType))
            {
                _VehicleList.Add( (int) fType);
                Save();
            }
        }

        public CampaignData GetCampaignLevelData( int level)
        {
            for ( var i = 0; i < _campaignList.Count; i++)
            {
                if ( _campaignList[i].Level == level)
                {
                    return _campaignList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// With no list yet, Muscle is unlocked first, which also saves, and then the lookup runs.
        /// </summary>
        public bool IsVehicleUnlocked( VehicleType fType)
        {
            if ( _VehicleList == null)
            {
                UnlockVehicle( VehicleType.Muscle);
            }

            return _VehicleList.Contains( (int) fType);
        }

        /// <summary>
        /// Adds the code or updates its date by exact string match, then saves in either case.
        /// </summary>
        public void RegisterQR(string code, string date)
        {
            if (_QRList == null)
            {
                _QRList = new List<QRUnlockData>();
            }

            var entry = _QRList.Find( x => x.Code.Equals( code));
            if ( entry != null)
            {
                entry.Date = date;
            }
            else
            {
                _QRList.Add( new QRUnlockData
                {
                    Code = code,
                    Date = date
                });
            }
            
            Save();
        }

        public string GetQRDate(string code)
        {
            if ( _QRList != null)
            {
                var entry = _QRList.Find( x => x.Code.Equals( code));
                if ( entry != null)
                {
                    return entry.Date;
                }
            }
            return "";
        }
    }

    [System.Serializable]
    public class CampaignData
    {
        public int Level;
        public int Stars;
        [System.NonSerialized]public int CurrentEase;

        public CampaignData()
        {
            CurrentEase = 0;
        }
    }

    [System.Serializable]
    public class QRUnlockData
    {
        public string Code;
        public string Date;
    }
}

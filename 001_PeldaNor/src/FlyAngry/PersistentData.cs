/*
 * Keeps one child's saved progress: campaign scores and stars, flier unlock counts, QR code dates,
 * power onboarding counts and a toy onboarding counter. It is stored as JSON through Unity's
 * JsonUtility in a per-child file under Application.persistentDataPath. Create is the entry point:
 * it loads that file or, when deserialization yields null, builds a new record with level 1 and
 * the Hatchling flier. RegisterToyOnBoarding, IncreasePowerOnboardingCount, UnlockFlier and
 * RegisterQR call Save themselves and rewrite the whole object. RegisterCampaignLevel and the two
 * difficulty methods don't, so their changes are written only by a later Save. Fields marked
 * NonSerialized are never written to the file.
 */
namespace FlyAngry {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;
    using Sirenix.OdinInspector;

    [Serializable]
    public class PersistentData {

        [SerializeField]
        private List<CampaignData> _campaignList;

        [SerializeField]
        private List<FlierData> _FlierList;

        [SerializeField]
        private List<QRUnlockData> _QRList;

        [SerializeField]
        private List<PowerOnboardingData> _PowerOnboardingList;

        /// <summary>
        /// Appended straight onto persistentDataPath, so it needs its leading slash; child ID "7"
        /// gives ".../PersistentData7.json".
        /// </summary>
        private const string Filename = "/PersistentData";

        /// <summary>
        /// Serialized with the rest, so a loaded record still knows which file Save must write.
        /// </summary>
        [SerializeField]
        private string _childID;

        [SerializeField]
        private int _ToyOnboardingCount;

        public int ToyOnboardingCount {
            get { return _ToyOnboardingCount; }
        }
        
        /// <summary>
        /// Overwrites the child's file with the full current state each time.
        /// </summary>
        public void Save() {
            string json = JsonUtility.ToJson(this);
            File.WriteAllText(Application.persistentDataPath + Filename + _childID + ".json", json);
        }

        /// <summary>
        /// Private, so new records are built only by Create; loaded ones come from JsonUtility.
        /// </summary>
        private PersistentData(string childID) {
            _childID = childID;
        }

        public static PersistentData Create(string childID) {
            string json = "";
            string path = Application.persistentDataPath + Filename + childID + ".json";
            if (File.Exists(path)) {
                json = File.ReadAllText(path);
            }
            // A null result covers both an unreadable payload and the no-file case, and sends
            // control to the new-record branch.
            var pData = JsonUtility.FromJson<PersistentData>(json);
            if (pData == null) {
                pData = new PersistentData(childID);
                // Registering level 1 also creates _campaignList, which the difficulty methods and
                // GetCampaignLevelData rely on being non-null.
                pData.RegisterCampaignLevel(1, 0, 0);
                // UnlockFlier saves, so the file exists after the first Create for a child.
                pData.UnlockFlier(FlierType.Hatchling);
            }

            return pData;
        }

        /// <summary>
        /// Finds or adds the level's entry and raises its ease by one; CurrentEase is not
        /// serialized and nothing is saved, so this lasts only for the session.
        /// </summary>
        public void DecreasesCampaignDifficulty(int level) {
            CampaignData cData = null;
            for (int l = 0; l < _campaignList.Count; l++) {
                if (_campaignList[l].Level == level) {
                    cData = _campaignList[l];
                    break;
                }
            }
            if (cData == null) {
                cData = new CampaignData();
                cData.Level = level;
                _campaignList.Add(cData);
            }

            cData.CurrentEase++;
        }

        /// <summary>
        /// A level with no entry is added with ease already 0 and the method returns early.
        /// </summary>
        public void ResetCampaignDifficulty(int level) {
            CampaignData cData = null;
            for (int l = 0; l < _campaignList.Count; l++) {
                if (_campaignList[l].Level == level) {
                    cData = _campaignList[l];
                    break;
                }
            }
            if (cData == null) {
                cData = new CampaignData();
                cData.Level = level;
                _campaignList.Add(cData);
                return;
            }

            cData.CurrentEase = 0;
        }

        public void RegisterToyOnBoarding() {
            _ToyOnboardingCount++;
            Save();
        }

        /// <summary>
        /// Base 10 plus 5 per unlock across all fliers, clamped to 15..50 only when the list
        /// exists: one Hatchling unlock gives 15, four unlocks give 30, eight or more give 50; with
        /// no list the result is 10.
        /// </summary>
        public int GetFlierUnlockCost() {
            int cost = 10;
            if (_FlierList != null) {
                for (int i = 0; i < _FlierList.Count; i++) {
                    cost += _FlierList[i].UnlockedCount * 5;
                }

                cost = Mathf.Clamp(cost, 15, 50);
            }
            return cost;
        }

        /// <summary>
        /// Increments the existing entry for the type or adds one with count 1. Both paths mark it
        /// Shown and save, though Shown itself is not written to the file.
        /// </summary>
        public void IncreasePowerOnboardingCount(FlierType fType) {
            if (_PowerOnboardingList != null) {
                foreach(PowerOnboardingData pod in _PowerOnboardingList) {
                    if (pod.FType == fType) {
                        pod.Count++;
                        pod.Shown = true;
                        Save();
                        return;
                    }
                }
            } else {
                _PowerOnboardingList = new List<PowerOnboardingData>();
            }
            _PowerOnboardingList.Add(new PowerOnboardingData {
                FType = fType,
                Count = 1,
                Shown = true 
            });
            Save();
        }

        /// <summary>
        /// Key is the count and Value the Shown flag; a type with no entry gives (0, false).
        /// </summary>
        public KeyValuePair<int, bool> GetPowerOnboardingCount(FlierType fType) {
            if (this._PowerOnboardingList != null) {
                foreach (PowerOnboardingData pod in this._PowerOnboardingList) {
                    if (pod.FType == fType) {
                        return new KeyValuePair<int, bool>(pod.Count, pod.Shown);
                    }
                }
            }
            return new KeyValuePair<int, bool>(0, false);
        }

        /// <summary>
        /// Inserts or updates the level's entry: stars are clamped (5 becomes 3, -1 becomes 0) and
        /// the given highscore replaces the stored one as is. Nothing is saved here.
        /// </summary>
        public CampaignData RegisterCampaignLevel(int level, int highscore, int stars) {
            if (_campaignList == null) {
                _campaignList = new List<CampaignData>();
            }
            CampaignData cData = null;
            for (int l = 0; l < _campaignList.Count; l++) {
                if (_campaignList[l].Level == level) {
                    cData = _campaignList[l];
                    break;
                }
            }
            if (cData == null) {
                cData = new CampaignData();
                cData.Level = level;
                _campaignList.Add(cData);
            }
            cData.Stars = Mathf.Clamp(stars, 0, 3);
            cData.HighScore = highscore;

            return cData;
        }


        /// <summary>
        /// The first unlock of a type adds an entry with count 1 and later unlocks increment it;
        /// these counts drive GetFlierUnlockCost.
        /// </summary>
        public void UnlockFlier(FlierType fType) {
            if (_FlierList == null) {
                _FlierList = new List<FlierData>() { 
                    new FlierData() { FlierID = (int)fType, UnlockedCount = 1 }
                };
            } else {
                var data = _FlierList.Find(x => x.FlierID == (int)fType);
                if (data == null) {
                    _FlierList.Add(new FlierData() { FlierID = (int)fType, UnlockedCount = 1 });
                } else {
                    data.UnlockedCount++;
                }
            }
            Save();
        }

        /// <summary>
        /// Returns null when the level was never registered.
        /// </summary>
        public CampaignData GetCampaignLevelData(int level) {
            for (int i = 0; i < _campaignList.Count; i++) {
                if (_campaignList[i].Level == level) {
                    return _campaignList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A missing list is first seeded with Hatchling, which saves; the result is still null for
        /// a type never unlocked.
        /// </summary>
        public FlierData GetFlierData(FlierType fType) {
            if (_FlierList == null) {
                UnlockFlier(FlierType.Hatchling);
            }

            return _FlierList.Find(x => x.FlierID == (int)fType);
        }

        /// <summary>
        /// Matches codes with ordinal string Equals; a known code gets its date replaced, a new one
        /// is appended, and the record is saved either way.
        /// </summary>
        public void RegisterQR(string code, string date) {
            if (_QRList == null) {
                _QRList = new List<QRUnlockData>();
            }
            var qrData = _QRList.Find(x => x.Code.Equals(code));
            if (qrData != null) {
                qrData.Date = date;
            } else {
                _QRList.Add(
                    new QRUnlockData() {
                        Code = code,
                        Date = date
                    }
                );
            }
            this.Save();
        }

        /// <summary>
        /// Returns an empty string when the code was never registered.
        /// </summary>
        public string GetQRDate(string code) {
            if (_QRList != null) {
                var qrData = _QRList.Find(x => x.Code.Equals(code));
                if (qrData != null) {
                    return qrData.Date;
                }
            }
            return "";
        }
        
    }

    /// <summary>
    /// Only Level, HighScore and Stars reach the file.
    /// </summary>
    [Serializable]
    public class CampaignData {
        public int Level;
        public int HighScore;
        public int Stars;
        /// <summary>
        /// Counts difficulty reductions from DecreasesCampaignDifficulty; zeroed by
        /// ResetCampaignDifficulty.
        /// </summary>
        [NonSerialized]
        public int CurrentEase;
        [NonSerialized]
        public float BonusResetTime;
        public CampaignData() {
            CurrentEase = 0;
        }
    }

    [Serializable]
    public class FlierData {
        /// <summary>
        /// Holds a FlierType value cast to int.
        /// </summary>
        public int FlierID;
        public int UnlockedCount;
        public FlierData() { }
    }

    [Serializable]
    public class QRUnlockData {
        public string Code;
        public string Date;
        public QRUnlockData() { }
    }

    [Serializable]
    public class PowerOnboardingData {
        public FlierType FType;
        public int Count;
        /// <summary>
        /// Set by IncreasePowerOnboardingCount but not persisted, so a record loaded from file
        /// reports false.
        /// </summary>
        [NonSerialized]
        public bool Shown;
        public PowerOnboardingData() { }
    }
}

/*
 * Keeps one child's progress: stars, mini-game play counts, unlocked avatars and drawings, catalog
 * and surprise records, and up to three recent drawing paths per category. Load reads a JSON
 * setting keyed by the child ID from DBManager, or builds a fresh object if none exists. Init then
 * adds the default avatars and SetOwner attaches the child. Save needs that owner and writes the
 * whole object back as JSON under the same key. The star methods dispatch an event and save
 * immediately. The unlock methods only set Dirty and leave saving to the caller.
 */
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    [System.Serializable]
    public class SPDictionary : SDictionary<int, SurpriseProgress>
    {
    }

    [System.Serializable]
    public class CiDictionary : SDictionary<string, CatalogItemProgress>
    {
    }

    [System.Serializable]
    public class DrawingList
    {
        /// <summary>
        /// SaveChildDrawing keeps these paths newest first.
        /// </summary>
        public List<string> List;

        public DrawingList()
        {
            List = new List<string>();
        }
    }

    [System.Serializable]
    public class DrawingDict : SDictionary<MKExternal.DrawingCategory, DrawingList>
    {
    }

    [System.Serializable]
    public class ChildProgress
    {

        /// <summary>
        /// Set by unlocks and star changes; nothing here clears it.
        /// </summary>
        public bool Dirty;

        /// <summary>
        /// Prefix of the DBManager setting key; the full key is this prefix plus the ChildID.
        /// </summary>
        private const string S_AVATAR_PROGRESS = "avatar_progress_";

        /// <summary>
        /// Two finished games make one progress level.
        /// </summary>
        private const float LEVEL_PROGRESS = 2;
        
        #region fields

        [SerializeField]
        private List<string> _UnlockedCreatorDrawingNames = new List<string>();

        [SerializeField]
        private List<int> _UnlockedAvatarImages = new List<int>();

        [SerializeField]
        private CiDictionary _CatalogContentProgress = new CiDictionary();
        
        [SerializeField]
        private DrawingDict _DrawingsDict = new DrawingDict();

        [SerializeField]
        private int _CurrentStarCount;

        /// <summary>
        /// This field counts finished games and is exposed as BublezorPlayedGames.
        /// </summary>
        [SerializeField]
        private int _BubbleGameLevel;

        [SerializeField]
        private int _BucketGameLevel;

        [SerializeField]
        private int _MemoryGameLevel;

        [SerializeField]
        private int _ArkanoidGameLevel;

        /// <summary>
        /// Keyed by surprise ID; its count gives UniquePlayedGames.
        /// </summary>
        [SerializeField]
        private SPDictionary _SurpriseProgressList;

        public Child Owner { get; private set; }

        #endregion

        #region props

        public int CurrentStarCount
        {
            get => _CurrentStarCount;
            private set => _CurrentStarCount = value;
        }

        public int BublezorPlayedGames
        {
            get => _BubbleGameLevel;
            private set => _BubbleGameLevel = value;
        }

        public int BucketPlayedGames
        {
            get => _BucketGameLevel;
            private set => _BucketGameLevel = value;
        }

        public int MemoryPlayedGames
        {
            get => _MemoryGameLevel;
            private set => _MemoryGameLevel = value;
        }

        public int ArkanoidPlayedGames
        {
            get => _ArkanoidGameLevel;
            private set => _ArkanoidGameLevel = value;
        }

        /// <summary>
        /// Clamp lifts 0 to 1 before the division by 2. So 0 or 1 games give level 0, 2 or 3 give
        /// level 1, and 5 games give level 2 (2.5 floored).
        /// </summary>
        public int BublezorProgressLevel
        {
            get { return Mathf.FloorToInt(Mathf.Clamp(_BubbleGameLevel, 1, int.MaxValue) / LEVEL_PROGRESS); }
        }

        public int BucketProgressLevel
        {
            get { return Mathf.FloorToInt(Mathf.Clamp(_BucketGameLevel, 1, int.MaxValue) / LEVEL_PROGRESS); }
        }

        public int MemoryProgressLevel
        {
            get { return Mathf.FloorToInt(Mathf.Clamp(_MemoryGameLevel, 1, int.MaxValue) / LEVEL_PROGRESS); }
        }

        public int ArkanoidProgressLevel
        {
            get { return Mathf.FloorToInt(Mathf.Clamp(_ArkanoidGameLevel, 1, int.MaxValue) / LEVEL_PROGRESS); }
        }

        /// <summary>
        /// Counts registered surprises, not mini-game plays.
        /// </summary>
        public int UniquePlayedGames
        {
            get { return _SurpriseProgressList.Count; }
        }

        public List<int> UnlockedAvatarImages
        {
            get { return _UnlockedAvatarImages; }
        }

        public List<string> UnlockedCreatorDrawingNames
        {
            get { return _UnlockedCreatorDrawingNames; }
        }

        #endregion

        /// <summary>
        /// Guards against a null avatar list before the default avatars are added.
        /// </summary>
        public void Init()
        {
            if (_UnlockedAvatarImages == null)
            {
                _UnlockedAvatarImages = new List<int>();
            }

            ProcessAvatarImages();
        }

        /// <summary>
        /// Makes sure four fixed avatar IDs are in the list. It runs on every load and after
        /// OverrideAvatars. Existing IDs are not added twice.
        /// </summary>
        private void ProcessAvatarImages()
        {
            EnsureAvatarImageIdIsInList(_UnlockedAvatarImages, 64475);
            EnsureAvatarImageIdIsInList(_UnlockedAvatarImages, 64493);
            EnsureAvatarImageIdIsInList(_UnlockedAvatarImages, 64511);
            EnsureAvatarImageIdIsInList(_UnlockedAvatarImages, 64457);
        }

        private static void EnsureAvatarImageIdIsInList(List<int> avatarImages, int avatarImage)
        {
            if (avatarImages.Contains(avatarImage))
            {
                return;
            }

            avatarImages.Add(avatarImage);
        }

        public bool IsDrawingUnlocked(string drawingName)
        {
            return _UnlockedCreatorDrawingNames.Contains(drawingName);
        }

        /// <summary>
        /// Marks the object dirty and appends the name; the caller must save.
        /// </summary>
        public void UnlockDrawing(string drawingNmae)
        {
            Dirty = true;
            _UnlockedCreatorDrawingNames.Add(drawingNmae);
        }

        /// <summary>
        /// The constructor is private, so code outside the class gets instances only through Load
        /// or FromJSON. It zeroes the counters, creates an empty surprise map and sets up the three
        /// drawing categories.
        /// </summary>
        private ChildProgress()
        {
            _CurrentStarCount = 0;
            _BubbleGameLevel = 0;
            _BucketGameLevel = 0;
            _MemoryGameLevel = 0;
            _ArkanoidGameLevel = 0;
            _SurpriseProgressList = new SPDictionary();
            CreateDrawingDict();
        }

        public void SetOwner(Child child)
        {
            Owner = child;
        }

        /// <summary>
        /// An unlisted game type changes nothing. The count is not saved here.
        /// </summary>
        public void OnFinishSurpriseryGame(SurpriseryMiniGameType gameType)
        {
            switch (gameType)
            {
                case SurpriseryMiniGameType.Bubblezor:
                    BublezorPlayedGames++;
                    break;
                case SurpriseryMiniGameType.Bucket:
                    BucketPlayedGames++;
                    break;
                case SurpriseryMiniGameType.Memory:
                    MemoryPlayedGames++;
                    break;
                case SurpriseryMiniGameType.Arkanoid:
                    ArkanoidPlayedGames++;
                    break;
            }
        }

        public int GetStarCount()
        {
            return CurrentStarCount;
        }

        /// <summary>
        /// Sets the count directly, with no event, no Dirty flag and no save.
        /// </summary>
        public void OverrideStars(int n)
        {
            CurrentStarCount = n;
        }

        /// <summary>
        /// Copies the caller's list so later edits to it don't reach this object, then re-adds the
        /// default avatars.
        /// </summary>
        public void OverrideAvatars(List<int> aList)
        {
            _UnlockedAvatarImages = new List<int>(aList);
            ProcessAvatarImages();
        }

        public void OverrideDrawings(List<string> aList)
        {
            _UnlockedCreatorDrawingNames = new List<string>(aList);
        }

        /// <summary>
        /// The event goes out before the count changes. Save then writes immediately, or only logs
        /// an error if there is no owner.
        /// </summary>
        public void UseStars(int nStars, string useReason)
        {
            Dirty = true;
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_CHILD_STARS_USED {AvatarStarChange = new AvatarStarChange {Amount = nStars, Reason = useReason}});
            _CurrentStarCount -= nStars;
            Save();
        }

        public void AddStars(int nStars, string label)
        {
            Dirty = true;
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_CHILD_STARS_GAINED {AvatarStarChange = new AvatarStarChange {Amount = nStars, Reason = label}});
            _CurrentStarCount += nStars;
            Save();
        }

        /// <summary>
        /// Returns null for an unknown ID, while GetCatalogItemProgress creates a missing entry.
        /// </summary>
        public SurpriseProgress GetSurpriseProgress(int id)
        {
            if (_SurpriseProgressList.ContainsKey(id))
            {
                return _SurpriseProgressList[id];
            }

            return null;
        }

        /// <summary>
        /// A first lookup creates and stores a blank record, so the map grows with each new item
        /// queried. Nothing is saved here.
        /// </summary>
        public CatalogItemProgress GetCatalogItemProgress(string id)
        {
            if (_CatalogContentProgress.ContainsKey(id))
            {
                return _CatalogContentProgress[id];
            }

            var result = new CatalogItemProgress() {ItemId = id};
            _CatalogContentProgress.Add(id, result);
            return result;
        }

        /// <summary>
        /// Repeat calls return the existing record instead of replacing it.
        /// </summary>
        public SurpriseProgress RegisterSurprise(int id)
        {
            if (_SurpriseProgressList.ContainsKey(id))
            {
                return _SurpriseProgressList[id];
            }

            var sp = new SurpriseProgress(id);
            _SurpriseProgressList.Add(id, sp);
            return sp;
        }

        /// <summary>
        /// A missing setting gives a fresh object; otherwise the stored JSON is deserialized. Init
        /// and SetOwner run in both cases.
        /// </summary>
        public static ChildProgress Load(Child child)
        {
            var s = UnitySingleton<DBManager>.Instance.GetSetting(S_AVATAR_PROGRESS + child.ChildID);

            ChildProgress toRet;
            if (s == null)
            {
                toRet = new ChildProgress();
            }
            else
            {
                toRet = FromJSON(s.Value);
            }

            toRet.Init();
            toRet.SetOwner(child);
            return toRet;
        }


        /// <summary>
        /// Owner is a property, which JsonUtility does not serialize, so it must be set through
        /// SetOwner after loading.
        /// </summary>
        public void Save()
        {
            if (Owner == null)
            {
                Debug.LogError("Tried to save a ownerless ChildProgress");
                return;
            }

            var json = ToJSON();
            UnitySingleton<DBManager>.Instance.AddSetting(S_AVATAR_PROGRESS + Owner.ChildID, json);
        }

        public bool IsAvatarUnlocked(AvatarInfo aInfo)
        {
            return _UnlockedAvatarImages.Contains(aInfo.AvatarID);
        }

        public void UnlockAvatar(AvatarInfo aInfo)
        {
            Dirty = true;
            _UnlockedAvatarImages.Add(aInfo.AvatarID);
        }

        /// <summary>
        /// Rebuilds the dictionary when it is null, adds the category on demand, and returns
        /// without saving if the path is already listed.
        /// </summary>
        public void SaveChildDrawing(MKExternal.DrawingCategory cat, string drawingPath)
        {
            if (_DrawingsDict == null)
            {
                CreateDrawingDict();
            }

            if (!_DrawingsDict.ContainsKey(cat))
            {
                _DrawingsDict.Add(cat, new DrawingList());
            }

            var dl = _DrawingsDict[cat];

            // first check if we already have this drawing
            foreach (var path in dl.List)
            {
                if (path == drawingPath)
                {
                    return;
                }
            }

            // add to list and remove 4th element if there are more than 3 elements in it
            dl.List.Insert(0, drawingPath);
            // The new path goes in at index 0, so a fourth entry is the oldest. Example: [b,c,d]
            // plus a gives [a,b,c,d]. The files for d are deleted and the list becomes [a,b,c].
            if (dl.List.Count > 3)
            {
                // delete jpg
                if (System.IO.File.Exists(dl.List[3]))
                {
                    System.IO.File.Delete(dl.List[3]);
                }

                // delete json
                var jsonPath = dl.List[3].Replace("jpg", "json");
                // The json and data companions share the jpg path with "jpg" replaced, so x/d.jpg
                // maps to x/d.json and x/d.data.
                if (System.IO.File.Exists(jsonPath))
                {
                    System.IO.File.Delete(jsonPath);
                }

                // delete data
                var dataPath = dl.List[3].Replace("jpg", "data");
                if (System.IO.File.Exists(dataPath))
                {
                    System.IO.File.Delete(dataPath);
                }

                dl.List.RemoveAt(3);
            }

            _DrawingsDict[cat] = dl;
            Save();
        }

        /// <summary>
        /// Returns the live list, so a caller's edits change the stored progress.
        /// </summary>
        public List<string> GetChildDrawings(MKExternal.DrawingCategory cat)
        {
            if (_DrawingsDict == null)
            {
                CreateDrawingDict();
            }

            if (!_DrawingsDict.ContainsKey(cat))
            {
                _DrawingsDict.Add(cat, new DrawingList());
            }

            return _DrawingsDict[cat].List;
        }

        /// <summary>
        /// Starts with three empty categories; SaveChildDrawing and GetChildDrawings add any other
        /// category on demand.
        /// </summary>
        private void CreateDrawingDict()
        {
            _DrawingsDict = new DrawingDict();
            _DrawingsDict.Add(MKExternal.DrawingCategory.Animal, new DrawingList());
            _DrawingsDict.Add(MKExternal.DrawingCategory.Object, new DrawingList());
            _DrawingsDict.Add(MKExternal.DrawingCategory.Character, new DrawingList());
        }

        /// <summary>
        /// JsonUtility fills only public and [SerializeField] fields, so Owner stays null until
        /// SetOwner is called.
        /// </summary>
        public static ChildProgress FromJSON(string jsonString)
        {
            return JsonUtility.FromJson<ChildProgress>(jsonString);
        }

        public string ToJSON()
        {
            return JsonUtility.ToJson(this);
        }
    }
}

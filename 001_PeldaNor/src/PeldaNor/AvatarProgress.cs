/*
 * Keeps one child's avatar progress (star balance, a game counter, registered surprises, unlocked
 * drawings and avatar images, and a last-played value) and stores it as JSON in a DBManager
 * setting keyed by the child's ChildID. Load reads that setting or starts a fresh record, then
 * runs Init and SetOwner. Save needs an owner, so an instance must come from Load or get SetOwner
 * before it is saved. Star changes and SetLastDayWakaGamePlayed save at once; the other mutators
 * change only memory until Save is next called.
 */
using System;
using System.Collections.Generic;
using Flux;
using UnityEngine;

namespace PeldaNor 
{
	
	// ==================================================================================
	[Serializable]
	public class AvatarProgress
	{
		/// <summary>
		/// Prefix of the setting key; the child's ChildID is appended, so each child gets its own
		/// stored record.
		/// </summary>
		private const string S_AVATAR_PROGRESS = "avatar_progress_";
		
		// ------------------------------------------------------------------------------
		// Properties
		// ------------------------------------------------------------------------------

		// Public properties below

		[SerializeField] int _CurrentStarCount;
		/// <summary>
		/// Backs PlayedGames: OnFinishBubbleGame adds one per call and OverridePlayedGames replaces
		/// it.
		/// </summary>
		[SerializeField] int _BubbleGameLevel;
		/// <summary>
		/// Surprise progress keyed by surprise id; its Count is UniquePlayedGames, and
		/// RegisterSurprise passes that count to each new entry.
		/// </summary>
		[SerializeField] private SPDictionary _SurpriseProgressList;
		[SerializeField] private List<string> _UnlockedCreatorDrawingNames = new List<string>();
		/// <summary>
		/// Stays -1 until SetLastDayWakaGamePlayed stores the value GetUnixTimestamp returns for a
		/// date.
		/// </summary>
		[SerializeField] private int _LastDayPlayedWakaGame = -1;
		[SerializeField] private List<int> _UnlockedAvatarImages = new List<int>();
		/// <summary>
		/// An auto-property, so JsonUtility does not write it; Load sets it again through SetOwner
		/// after reading.
		/// </summary>
		public Child Owner { get; private set; }

		public int CurrentStarCount
		{
			get { return _CurrentStarCount; }
			private set { _CurrentStarCount = value; }
		}

		public int PlayedGames
		{
			get { return _BubbleGameLevel; }
			private set { _BubbleGameLevel = value; }
		}

		public int UniquePlayedGames
		{
			// Counts registered surprises, not finished games.
			get { return _SurpriseProgressList.Count; }
		}

		public int LastDayPlayedWakaGame
		{
			get { return _LastDayPlayedWakaGame; }
		}

		public List<int> UnlockedAvatarImages
		{
			get { return _UnlockedAvatarImages; }
		}

		/// <summary>
		/// Used by Load when no setting is stored; the avatar list comes from its field initializer
		/// and from Init.
		/// </summary>
		private AvatarProgress()
		{
			_CurrentStarCount = 0;
			_BubbleGameLevel = 0;
			_SurpriseProgressList = new SPDictionary();
		}

		/// <summary>
		/// Rebuilds a missing avatar list and seeds four default image ids when the list is empty.
		/// A fresh record, or one stored with an empty or absent list, therefore starts with those
		/// four unlocked.
		/// </summary>
		public void Init()
		{
			if (_UnlockedAvatarImages == null)
			{
				_UnlockedAvatarImages = new List<int>();
			}

			if (_UnlockedAvatarImages.Count == 0)
			{
				_UnlockedAvatarImages.Add(64475);
				_UnlockedAvatarImages.Add(64493);
				_UnlockedAvatarImages.Add(64511);
				_UnlockedAvatarImages.Add(64457);
			}
		}

		public bool IsDrawingUnlocked(string drawingName)
		{
			return _UnlockedCreatorDrawingNames.Contains(drawingName);
		}

		public void UnlockDrawing(string drawingNmae)
		{
			_UnlockedCreatorDrawingNames.Add(drawingNmae);
		}

		public void SetOwner(Child child)
		{
			Owner = child;
		}

		public void OnFinishBubbleGame()
		{
			this.PlayedGames++;
		}

		public void OverridePlayedGames(int n)
		{
			this.PlayedGames = n;
		}

		public void OverrideStars(int n)
		{
			this.CurrentStarCount = n;
		}

		public void OverrideAvatars(List<int> aList)
		{
			// Copies the given list, so later changes to the caller's list do not reach this
			// object.
			_UnlockedAvatarImages = new List<int>(aList);
		}

		/// <summary>
		/// Dispatches STARS_USED with the amount and label, then subtracts and saves. There is no
		/// lower bound: using 3 stars from a balance of 2 leaves -1.
		/// </summary>
		public void UseStars(int nStars, string label)
		{
			FluxDispatcher.Instance.Dispatch(new FluxAction (FluxActionType.STARS_USED, new AvatarStarChange
			{
				Amount = nStars,
				Label = label
			}));
			_CurrentStarCount -= nStars;
			Save();
		}

		/// <summary>
		/// Mirror of UseStars with STARS_GAINED: gaining 5 on a balance of 10 dispatches Amount 5,
		/// leaves 15 and saves.
		/// </summary>
		public void AddStars(int nStars, string label)
		{
			FluxDispatcher.Instance.Dispatch(new FluxAction (FluxActionType.STARS_GAINED, new AvatarStarChange
			{
				Amount = nStars,
				Label = label
			}));
			_CurrentStarCount += nStars;
			Save();
		}

	    public void SetLastDayWakaGamePlayed(DateTime time)
	    {
	        _LastDayPlayedWakaGame = time.GetUnixTimestamp();
            Save();
	    }

        /// <summary>
        /// Returns null rather than throwing for an unregistered id; RegisterSurprise is the call
        /// that creates entries.
        /// </summary>
        public SurpriseProgress GetSurpriseProgress(int id)
        {
            if (_SurpriseProgressList.ContainsKey(id))
            {
                return _SurpriseProgressList[id];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A repeated id returns the existing entry. A new entry gets the current count, so the
        /// first surprise registered gets 0, the second 1, and so on.
        /// </summary>
        public SurpriseProgress RegisterSurprise(int id)
        {
            if (_SurpriseProgressList.ContainsKey(id))
            {
                return _SurpriseProgressList[id];
            }
            else
            {
                var sPro = new SurpriseProgress(id, _SurpriseProgressList.Count);
                _SurpriseProgressList.Add(id, sPro);
                return sPro;
            }
        }

        /// <summary>
        /// Reads the child's setting. With none stored it builds a fresh default instance;
        /// otherwise it deserializes the JSON. Either way, Init fills in the default avatars and
        /// SetOwner attaches the child, so later Save calls can form the key.
        /// </summary>
        public static AvatarProgress Load(Child child)
        {
            // Pull JSON from settings manager
            Setting settingLoaded = DBManager.Instance.GetSetting(S_AVATAR_PROGRESS + child.ChildID);
            AvatarProgress progress;
            if (settingLoaded == null)
            {
                progress = new AvatarProgress();
            }
            else
            {
                progress = AvatarProgress.FromJSON(settingLoaded.Value);
            }
            progress.Init();
            progress.SetOwner(child);
            return progress;
        }

        public void Save()
        {
            // Without an owner there is no key, so the save is skipped with an error log and the
            // in-memory changes stay unsaved.
            if (Owner == null)
            {
                Debug.LogError("Tried to save a ownerless AvatarProgress");
                return;
            }
            string jsonString = ToJSON();
            DBManager.Instance.AddSetting(S_AVATAR_PROGRESS + Owner.ChildID, jsonString);
        }

		public bool IsAvatarUnlocked(AvatarInfo aInfo)
		{
			return _UnlockedAvatarImages.Contains(aInfo.AvatarID);
		}

		public void UnlockAvatar(AvatarInfo aInfo)
		{
			// Appends without checking for duplicates and without saving; Save must be called to
			// persist it.
			_UnlockedAvatarImages.Add(aInfo.AvatarID);
		}

		// -----------------------------------------------------------------------------
		// Serialization
		// -----------------------------------------------------------------------------
		public static AvatarProgress FromJSON(string jsonString)
        {
            // JsonUtility fills the serialized fields from the string; Owner is not among them, so
            // Load sets it afterwards.
            return JsonUtility.FromJson<AvatarProgress>(jsonString);
        }

        public string ToJSON()
        {
            return JsonUtility.ToJson( this );
        }

    }
    
} // namespace PeldaNor

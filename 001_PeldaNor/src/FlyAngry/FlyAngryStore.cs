/*
 * Holds the state of one round of the slingshot game and turns dispatched actions into state
 * changes plus change events for views. Initialize resets the state, reads level parameters and
 * the ease tier from the configuration store, and fills an object pool from the prefab listing.
 * OnDispatch then walks the round: the map is placed, the team is picked, birds are fired and
 * either crash or land, and eggs feed a capped power bar. Lives are counted from the team list,
 * and checkpoints only move forward in z. The end of a round writes score and stars to persistent
 * data and reports analytics.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using FluxUnity;
using PoolingSystem;

namespace FlyAngry
{
	public class FlyAngryStore : FluxBaseMonoBehaviourStore<FlyAngryStore>
	{
		/// <summary>
		/// Store identifier 1. The navigation store below uses 2, and both use the same dispatcher.
		/// </summary>
		public override int FluxStoreID { get { return 1; } }
		public override IFluxDispatcher Dispatcher { get { return ABDispatcher.Instance; } }

		public CameraHandler CamHandler;
		public Camera UICamera;

        public float EndBlockZ = 17000;
		
		/// <summary>
		/// Upper bound of PowerLevel. Power can only be used when the bar equals it exactly. The
		/// fill bonuses are fractions of it, so with 200, FillBar75 adds 150.
		/// </summary>
		public int PowerCap = 200;
	
		public AudioClip VictoryMusic;

		public RectTransform EggAnchorRT;

		public GameObject ToyFx;

		public GameObject SlingshotPrefab;

		public TeamArea TeamAreaPrefab;

        /// <summary>
        /// Set when the slingshot fires. It is null before the first shot and after NewGame.
        /// </summary>
        public BaseFlier CurrentBird { get; private set; }
        public LevelParameters LevelParameters;
        public PrefabListing PrefabListing;
		public BonusListing BonusListing;
		public FlierPortraitDB FlierPortraitDB;
        public Vector3 MovementDirection { get; private set; }
        public Vector3 RightSideDirection { get; private set; }
		/// <summary>
		/// The raw sum of every power increment before the modifier and halving are applied. It is
		/// saved as the round's score and compared with the high score.
		/// </summary>
		public int EggPoints { get; private set; }
		public int HighScore{ get; private set; }
		public int KickedPigs{ get; private set; }

		public TeamArea TeamArea { get; private set; }
        public Vector3 CurrentCheckpoint { get; private set; }
		
		/// <summary>
		/// Counted from the Alive flags on every read rather than stored, so it always matches the
		/// team list. An empty team gives 0.
		/// </summary>
		public int CurrentLives
		{
			get
			{
				int val = 0;
				for (int i = 0; i < TeamComposition.Count; ++i)
				{
					if (TeamComposition [i].Alive)
						val++;
				}
				return val;
			}
		}

		public float PowerLevel { get; private set; }
		public GameState State { get; private set; }
		public bool PowerActive { get; private set; }

		/// <summary>
		/// Copied from the campaign's current ease in Initialize only; later difficulty changes
		/// made by OnGameEnd don't update it.
		/// </summary>
		public int EaseTier { get; private set;}

		GameObject _SlingShot;

        public List<FlierLife> TeamComposition {get; private set;}
		
        /// <summary>
        /// Null until a toy bonus is applied. Only the latest bonus type is kept, while a modifier
        /// set by an earlier bonus of another family stays in force.
        /// </summary>
        public ToyBonusType? CurrentBonus { get; private set; }
		
		public float GravityModifier { get; private set; }
		public float PowerModifier { get; private set; }

		public bool IsGamePaused { get; private set; }
        
		public PoolingSystem.Pool MainPool { get; private set; }

		/// <summary>
		/// This flag is static, so a new store instance doesn't reset it. Once set, the in-play toy
		/// analytics event isn't sent again.
		/// </summary>
		private static bool _ToyUsedGame;

		/// <summary>
		/// Time the round began. Analytics durations are measured from it, and NewGame resets it.
		/// </summary>
		private float _StartTime;

		/// <summary>
		/// Set once a checkpoint ahead of the start is reached and passed to TeamArea.Reposition on
		/// a crash. NewGame clears it.
		/// </summary>
		private bool _CheckPointActivated;

		/// <summary>
		/// Where the map was placed; NewGame puts the checkpoint back here.
		/// </summary>
		private Vector3 _MapStartPosition;

		/// <summary>
		/// Flier types that have already shown the power onboarding during this store's lifetime.
		/// The list is created on first use.
		/// </summary>
		private List<FlierType> _PowerOnboardingList;
		
		/// <summary>
		/// Sets the starting state before any action arrives. Missing campaign data is created
		/// through the debug path, so reading the ease tier finds data. The configured level
		/// parameters replace the inspector value only when they are set.
		/// </summary>
		protected override void Initialize()
		{
            base.Initialize();

            State = GameState.Starting;
			
			PowerLevel = 0;
			KickedPigs = 0;
			CurrentCheckpoint = Vector3.zero;
			_StartTime = Time.time;
            MovementDirection = Vector3.forward;
            RightSideDirection = Vector3.right;

            if (FlyAngryConfigurationStore.Instance.LevelParameters != null)
            {
                LevelParameters = FlyAngryConfigurationStore.Instance.LevelParameters;
            }

            if (FlyAngryConfigurationStore.Instance.CurrentCampaignData == null)
            {
                FlyAngryConfigurationStore.Instance.DebugCreateCurrentCampaignData();
            }

            EaseTier = FlyAngryConfigurationStore.Instance.CurrentCampaignData.CurrentEase;

            GravityModifier = 1;
			PowerModifier = 1;
            TeamComposition = new List<FlierLife>();
            InitPool();
        }

        /// <summary>
        /// Registers one unlimited pool option per prefab and then preloads them. It preloads 5 of
        /// each spawn type, 1 of each bird, 10 of each building part, and 10 of each single prefab
        /// (egg, balloon mine, projectile, pickup effect, building pig). Without a prefab listing
        /// nothing is registered.
        /// </summary>
        private void InitPool()
        {
            // The pool component is added before the listing check, so MainPool exists after
            // Initialize even when no prefabs are registered.
            MainPool = gameObject.AddComponent<PoolingSystem.Pool>();

            if (PrefabListing == null)
                return;

            foreach (KeyValuePair<SpawnType, GameObject> item in PrefabListing.PList)
            {
                PoolOptions _poolOptions = new PoolOptions()
                {
                    Prefab = item.Value,
                    PreLoad = 5,
                    Limit = false,
                    MaxCount = 0,
                    Notification = PoolingSystem.NotificationType.Interface
                };
                MainPool.PoolOptionsContainer.Add(_poolOptions);

            }

            foreach (KeyValuePair<FlierType, GameObject> item in PrefabListing.BirdList)
            {
                PoolOptions _poolOptions = new PoolOptions()
                {
                    Prefab = item.Value,
                    PreLoad = 1,
                    Limit = false,
                    MaxCount = 0,
                    Notification = PoolingSystem.NotificationType.Interface
                };
                MainPool.PoolOptionsContainer.Add(_poolOptions);
            }

            foreach (GameObject so in PrefabListing.BuildingPartList)
            {
                PoolOptions _poolOptions = new PoolOptions()
                {
                    Prefab = so,
                    PreLoad = 10,
                    Limit = false,
                    MaxCount = 0,
                    Notification = PoolingSystem.NotificationType.Interface
                };
                MainPool.PoolOptionsContainer.Add(_poolOptions);

            }

            PoolOptions _eggOptions = new PoolOptions()
            {
                Prefab = PrefabListing.EggPrefab,
                PreLoad = 10,
                Limit = false,
                MaxCount = 0,
                Notification = PoolingSystem.NotificationType.Interface
            };
            MainPool.PoolOptionsContainer.Add(_eggOptions);

            _eggOptions = new PoolOptions()
            {
                Prefab = PrefabListing.BalloonMinePrefab,
                PreLoad = 10,
                Limit = false,
                MaxCount = 0,
                Notification = PoolingSystem.NotificationType.Interface
            };
            MainPool.PoolOptionsContainer.Add(_eggOptions);

            _eggOptions = new PoolOptions()
            {
                Prefab = PrefabListing.NerfProjectilePrefab,
                PreLoad = 10,
                Limit = false,
                MaxCount = 0,
                Notification = PoolingSystem.NotificationType.Interface
            };
            MainPool.PoolOptionsContainer.Add(_eggOptions);

            _eggOptions = new PoolOptions()
            {
                Prefab = PrefabListing.PickupEffectPrefab,
                PreLoad = 10,
                Limit = false,
                MaxCount = 0,
                Notification = PoolingSystem.NotificationType.Interface
            };
            MainPool.PoolOptionsContainer.Add(_eggOptions);

            _eggOptions = new PoolOptions()
            {
                Prefab = PrefabListing.BuildingPigPrefab,
                PreLoad = 10,
                Limit = false,
                MaxCount = 0,
                Notification = PoolingSystem.NotificationType.Interface
            };
            MainPool.PoolOptionsContainer.Add(_eggOptions);

            // Preloading runs only after every option has been added to the container.
            MainPool.PreLoad();
        }

        /// <summary>
        /// Handles one action per call through a chain of type tests. Only the first matching
        /// branch runs, and any action type not listed is ignored.
        /// </summary>
        public override void OnDispatch(IFluxAction action)
		{
			if (action is MapInitialized) {
				TeamArea = GameObject.Instantiate (TeamAreaPrefab);
				TeamArea.Initialize (LevelParameters.Slots);
				// The map position moves the team area and also becomes the first checkpoint and
				// the start position that NewGame restores.
				CurrentCheckpoint = TeamArea.transform.position = ((MapInitialized)action).Position;
				_MapStartPosition = CurrentCheckpoint;

				_SlingShot = GameObject.Instantiate (SlingshotPrefab);
				// Parented with worldPositionStays false, so the slingshot keeps its prefab's
				// local pose under the slot.
				_SlingShot.transform.SetParent (TeamArea.SlingshotPosition.transform, false);
				CamHandler.SetTeamMode(TeamArea.SelectionCamPos);
			}

			else if(action is TeamselectorInitialized){
				State = GameState.TeamSelection;
				EmitChanges (new TeamSelectionInitEvent ());
			}

			else if(action is TeamSelectionUpdate){
				EmitChanges (new TeamSelectionUpdateEvent ());
			}

			else if(action is TeamSelected){
				// Builds the team from the filled spawn slots, one living entry per slot, in slot
				// order. Duplicate flier types get separate entries.
				for (int i = 0; i < TeamArea.SlingSpawnList.Count; ++i) {
					SlingSpawnpoint spawn = TeamArea.SlingSpawnList [i];
					if (spawn.IsSet) {
						TeamComposition.Add (new FlierLife() { Type = spawn.Flier.FlierType, Alive = true });
					}
				}
				// With no birds the state stays at team selection and no slingshot event is
				// emitted.
				if (TeamComposition.Count == 0) {
					Debug.LogError ("There were no birds in spawns... this shouldn't happen...");
					return;
				}
					
				State = GameState.Aiming;
				EmitChanges (new InitSlingshotEvent ());
			}
            
			else if(action is OpenUnlockControl)
			{
				EmitChanges(new UnlockFlierEvent() { FlierType = ((OpenUnlockControl)action).FlierType });
			}

			else if (action is ToyDetected) {
				if (State == GameState.TeamSelection) {
					// A ToyUsedEvent is emitted either way; its flag is true only once the
					// campaign's bonus reset time has passed.
					if (Time.time >= FlyAngryConfigurationStore.Instance.CurrentCampaignData.BonusResetTime) {
						EmitChanges (new ToyUsedEvent () { IsEnabled = true });
						}
						else
						{
							EmitChanges (new ToyUsedEvent () { IsEnabled = false });
						}


						// The first-use analytics event is sent once, guarded by a flag kept in
						// the configuration store.
						if (!FlyAngryConfigurationStore.Instance.ToyUsed) {
							FlyAngryConfigurationStore.Instance.ToyUsed = true;
							MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent ("AngryBirds", "KeyKeyToyUsed", "");
						}
					} else if (!_ToyUsedGame) {
					// Outside team selection, a toy used while aiming or flying is reported once,
					// through the static flag.
					if ((State == GameState.Flying) || (State == GameState.Aiming)) {
							_ToyUsedGame = true;
							MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent ("AngryBirds", "KeyKeyToyUsedToPlay", "");
						}
					}
					
				}
			else if (action is ToyReleased) {
					IsGamePaused = false;
				}
				else if (action is ToyBonusUsed) {
					// The bonus is applied before the event, so listeners read the updated
					// modifiers and power.
					ToyBonusType type = ((ToyBonusUsed)action).BonusType;
					ActivateBonus (type);
					EmitChanges (new ToyBonusGainedEvent () { ToyBonusType = type });	
				}

			else if(action is SlingshotInitialized){
				EmitChanges (new ReloadSlingshotEvent ());
			}

			else if(action is SlingshotFired){
				State = GameState.Flying;
				// The fired bird becomes the current bird that crash handling, team bookkeeping
				// and power onboarding read later.
				CurrentBird = ((SlingshotFired)action).Flier;       
                if (CurrentBird == null)
                {
                    Debug.LogError("oh shit, bird is null");
                }
                EmitChanges (new SlingshotFiredEvent ());
			}

			else if(action is FlierCrashed){
				// Relies on CurrentBird having been set by an earlier SlingshotFired.
				CamHandler.SetModeCrash(CurrentBird.transform, 15);
				EmitChanges (new FocusCrashedEvent ());
			}

			else if(action is ProcessCrash){
				//Remove current Bird;
				for (int i = 0; i < TeamComposition.Count; ++i) {
					FlierLife life = TeamComposition [i];
					// Only the first living entry of the crashed bird's type is marked dead, so a
					// team with two of one type loses only one life.
					if (life.Type == CurrentBird.FlierType && life.Alive == true) {
						life.Alive = false;
						break;
					}
				}

				// Survivors restart at the latest checkpoint, and with no lives left the round
				// ends as a defeat.
				if (CurrentLives > 0) {
                    Debug.LogError("BIRD_CRASHED");
					TeamArea.Reposition (CurrentCheckpoint,_CheckPointActivated);
					EmitChanges (new LoadCheckPointEvent ());
				} else {
					OnGameEnd (false);
				}
			} else if(action is FlierLanded){
				// A landing ends the round as a win, whatever lives remain.
				OnGameEnd(true);
			}
			else if(action is NewGame){
				// The bird is destroyed, not returned to the pool. Score, power and checkpoint
				// reset, and every team member is revived.
				if (CurrentBird != null) {
					Destroy (CurrentBird.gameObject);
				}
				PowerLevel = 0;
				EggPoints = 0;
				KickedPigs = 0;
				CurrentCheckpoint = _MapStartPosition;
				_CheckPointActivated = false;
				_StartTime = Time.time;
				for (int i = 0; i < TeamComposition.Count; ++i) {
					TeamComposition [i].Alive = true;
				}
				CurrentBird = null;

				EmitChanges(new LoadMapEvent());
			}

			else if(action is MapLoaded){
				// Goes straight back to aiming with the existing team; team selection is not
				// repeated.
				State = GameState.Aiming;
				EmitChanges (new ReloadSlingshotEvent ());
			}

			else if(action is EggCollected){
				IncrementPower(((EggCollected)action).EggPower);
			}
			else if(action is PowerUsed){
				// The onboarding check runs before the bar is emptied. PowerUsed drains the whole
				// bar, while PowerActivated leaves it for later PowerDecrease actions.
				OnPowerUsed();
                PowerLevel = 0;
				EmitChanges (new PowerUsedEvent ());
			}
			else if(action is PowerActivated)
			{
				OnPowerUsed();
				PowerActive = true;				
				EmitChanges (new PowerActivatedEvent ());
			}
			else if(action is PowerDeactivated)
			{
				PowerActive = false;				
				EmitChanges (new PowerDeactivatedEvent ());
			}
			else if (action is PowerDecrease)
			{
				DecreasePower(((PowerDecrease)action).Amount);				
			}
			else if (action is PowerOnBoardingClosed)
			{
				// Resumes only when time is paused, undoing the pause that OnPowerUsed sets when
				// it shows the onboarding.
				if (TimeManager.Instance.Paused)
				{
					TimeManager.Instance.Resume();							
				}
			}
			else if(action is KickedPig){
				KickedPigs ++;
				EmitChanges (new KickedPigEvent ());
			}

			else if(action is ActivateCheckPoint){
				Vector3 pos = ((ActivateCheckPoint)action).Position;
				// Checkpoints only advance. With the current z at 500, positions at z 500 or 300
				// are ignored, while z 800 is taken.
				if (pos.z <= CurrentCheckpoint.z)
					return;

				_CheckPointActivated = true;
				CurrentCheckpoint = pos;
                
				EmitChanges (new CheckpointActivatedEvent ());
			}

			else if (action is FreeFlier) {
				// Revives the first dead entry of the freed bird's type. The event is emitted even
				// when no entry matched.
				BaseFlier bird = ((FreeFlier)action).Flier;
				for (int i = 0; i < TeamComposition.Count; ++i) {
					FlierLife life = TeamComposition [i];
					if (life.Type == bird.FlierType && life.Alive == false) {
						life.Alive = true;
						break;
					}
				}

				EmitChanges (new BirdFreedEvent () { Flier = bird });
			}

			else if(action is ActivateGameOnboarding)
			{
				var type = ((ActivateGameOnboarding)action).Type;
				EmitChanges (new StartGameOnboarding () { OType = type});
			}
			
			else if (action is OpenMainMenu)
			{
				// Reports giving up with the seconds since the round started; TrackLevelEnd drops
				// the report unless the state is flying or result.
				TrackLevelEnd (Time.time - _StartTime, false, true);
			}
		}

		/// <summary>
		/// Sends the level-end analytics event with the time truncated to whole seconds, so 12.9
		/// gives 12. Nothing is sent in other states, such as leaving during team selection or
		/// aiming. Giving up wins over victory when choosing the label.
		/// </summary>
		private void TrackLevelEnd(float time, bool victory, bool gaveup)
		{
			if ((State == GameState.Flying) || (State == GameState.Result))
			{
				string status = "";
				if (gaveup) status = "Gaveup Level";
				else if (victory) status = "Level Ended - Victory";
				else status = "Level Ended - Defeat";

				int val = (int)time;
				MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent ("AngryBirds", status, string.Format ("Level - {0}", LevelParameters.LevelID), val);
			}
		}

		/// <summary>
		/// Tracks the power use, then decides whether to pause for the power onboarding. It shows
		/// at most once per flier type in this store, and never when the persisted count is above 2
		/// or the persisted flag is set. When shown, it raises the count, pauses time and emits the
		/// event; PowerOnBoardingClosed resumes.
		/// </summary>
		private void OnPowerUsed()
		{
			if (CurrentBird == null) {
				return;
			}
			
			MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent ("AngryBirds", "PowerUp Used", 
				string.Format ("Character - {0}",this.CurrentBird.FlierType.ToString ()));

			if ( _PowerOnboardingList == null )
			{
				_PowerOnboardingList = new List<FlierType>();
			}
			
			if (_PowerOnboardingList.Contains(this.CurrentBird.FlierType))
			{
				return;
			}
			
			var onboardingState = FlyAngryConfigurationStore.Instance.PersistentData.GetPowerOnboardingCount(CurrentBird.FlierType);
			if (onboardingState.Key > 2 || onboardingState.Value)
			{
				return;
			}

			_PowerOnboardingList.Add(this.CurrentBird.FlierType);

			FlyAngryConfigurationStore.Instance.PersistentData.IncreasePowerOnboardingCount(CurrentBird.FlierType);
			
			TimeManager.Instance.Pause();			
			
			EmitChanges(new ShowPowerOnboardingEvent());	
		}
		
		/// <summary>
		/// Gravity bonuses lower GravityModifier and egg bonuses raise PowerModifier. Fill bonuses
		/// add a share of the cap at once, and that share also counts toward EggPoints and is
		/// scaled by the power modifier. A bonus of one family leaves an earlier modifier of the
		/// other family in place.
		/// </summary>
		private void ActivateBonus(ToyBonusType bType)
		{
			this.CurrentBonus = bType;
			switch (bType) {
			case ToyBonusType.DecreaseGravity5:
					this.GravityModifier = 0.95f;
				break;
			case ToyBonusType.DecreaseGravity10:
				this.GravityModifier = 0.9f;
				break;
			case ToyBonusType.DecreaseGravity15:
				this.GravityModifier = 0.85f;
				break;
				
			case ToyBonusType.ExtraEggToPower15:
				this.PowerModifier = 1.15f;
				break;
			case ToyBonusType.ExtraEggToPower20:
				this.PowerModifier = 1.20f;
				break;
			case ToyBonusType.ExtraEggToPower25:
				this.PowerModifier = 1.25f;
				break;
				
			case ToyBonusType.FillBar50:
				IncrementPower((int)(this.PowerCap * 0.50f));
				break;
			case ToyBonusType.FillBar75:
				IncrementPower((int)(this.PowerCap * 0.75f));
				break;
			case ToyBonusType.FillBar100:
				IncrementPower(this.PowerCap);
				break;
				
			}
		}

		/// <summary>
		/// Returns the type of the first dead entry in team order, or null when every member is
		/// alive or the team is empty.
		/// </summary>
		public FlierType? GetKnockedOutBird()
		{
			for (int i = 0; i < TeamComposition.Count; ++i) {
				FlierLife life = TeamComposition [i];
				if(life.Alive == false){
					return life.Type;
				}
			}
			return null;
		}

		/// <summary>
		/// EggPoints gets the raw value. The bar gets it scaled by PowerModifier and halved while
		/// power is active, then clamped to the range 0 to PowerCap. Example: 40 with modifier 1.25
		/// while active adds 25.
		/// </summary>
		private void IncrementPower(int val)
		{
			EggPoints += val;
			float mod = val * PowerModifier;
			if(PowerActive){
				mod /= 2;
			}
			PowerLevel = Mathf.Clamp(PowerLevel + mod, 0, PowerCap);
			EmitChanges (new CollectablesUpdated ());
		}

		/// <summary>
		/// Clamped at 0, so draining more than remains just empties the bar.
		/// </summary>
		private void DecreasePower(float val)
		{
			PowerLevel = Mathf.Clamp(PowerLevel - val, 0, PowerCap);
			EmitChanges (new CollectablesUpdated ());
		}

		/// <summary>
		/// Ends the round. Level data is read, or registered with zeros when missing, and the high
		/// score becomes the larger of the stored score and this round's egg points. On a landing,
		/// stars are the surviving share times 3, truncated: 1 of 2 alive gives 1.5, which becomes
		/// 1. A defeat eases the level's difficulty instead. The level is then registered with this
		/// round's egg points and stars, and saved.
		/// </summary>
		private void OnGameEnd(bool landed){
			State = GameState.Result;

			CampaignData data = FlyAngryConfigurationStore.Instance.PersistentData.GetCampaignLevelData(LevelParameters.LevelID);
			if (data == null)
				data = FlyAngryConfigurationStore.Instance.PersistentData.RegisterCampaignLevel(LevelParameters.LevelID, 0, 0);

			int stars = data.Stars;
			HighScore = data.HighScore;

			if(EggPoints > HighScore){
				HighScore = EggPoints;
			}
			
			if (landed) {
				float rel = (float)CurrentLives / (float)TeamComposition.Count;
				float starCount = rel * 3;
				// Stars replace the stored count and are reported to the host only when higher;
				// otherwise the stored count is saved again.
				if (data.Stars < (int)starCount) {
					stars = (int)starCount;
					MKExternal.MKExternalInterface.Instance.AddStars(stars, "");
				}
				
				FlyAngryConfigurationStore.Instance.PersistentData.ResetCampaignDifficulty(LevelParameters.LevelID);
				// Needs an AudioSource on this object to play the victory music.
				AudioSource source = GetComponent<AudioSource> ();
				source.clip = VictoryMusic;
				source.Play ();
				
			} else {
				Debug.LogError("Increasing easiness");
				FlyAngryConfigurationStore.Instance.PersistentData.DecreasesCampaignDifficulty(LevelParameters.LevelID);
			}
			
			FlyAngryConfigurationStore.Instance.PersistentData.RegisterCampaignLevel (LevelParameters.LevelID, EggPoints, stars);
			FlyAngryConfigurationStore.Instance.PersistentData.Save ();
			TrackLevelEnd (Time.time - _StartTime, landed, false);
			EmitChanges (new ShowResultEvent(){ Landed = landed});
		}

		/// <summary>
		/// True only when the bar is exactly full. Increments clamp to PowerCap, so filling the bar
		/// makes this exact comparison hold.
		/// </summary>
		public bool CanUsePower()
		{
			return PowerLevel == PowerCap;
		}
	}
}

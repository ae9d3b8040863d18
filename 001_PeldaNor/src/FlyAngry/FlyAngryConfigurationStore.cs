/*
 * Holds the menu state, the child's persistent progress, the current level and campaign data, and
 * the localization text for the game, and answers actions routed through ABDispatcher. Initialize
 * reads the app context and loads persistent data keyed by the child ID. Start and OnDispatch both
 * rely on AppContextData and PersistentData, which Initialize sets. Start handles a QR code that
 * the app context already carries. OnDispatch checks the action type in a fixed chain, changes the
 * store's state, and emits change events such as MainMenuStateChange or BirdUnlockedEvent.
 * CurrentGameInfo holds the per-round team selection and bonus.
 */
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MKExternal;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace FlyAngry
{
    public class FlyAngryConfigurationStore : FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>
    {
        /// <summary>
        /// Maps QR code strings to flier types. Start and UnlockFlierQR both look codes up here,
        /// and codes missing from the map unlock nothing.
        /// </summary>
        public BirdQRCodeDictionary QRList;
        /// <summary>
        /// The state that OpenMainMenu restores outside the game. ShowCampaingMenu and StartGame
        /// save into it, and StartQR and OpenMainMenu set it directly.
        /// </summary>
        private FlyAngryStartMenuState _PreviousState;
        private LocalizationData _LocalizationData;
        /// <summary>
        /// ToyDetected sets this flag once and nothing here clears it, so the toy analytics event
        /// is sent at most once while the store exists.
        /// </summary>
        public bool ToyUsed;
        /// <summary>
        /// A flag for this session only. CanShowToyOnboarding checks it together with the persisted
        /// onboarding count.
        /// </summary>
        private bool _ToyOnboardingShown;

        public FlyAngryConfigurationStore Config { get; private set; }
        public PersistentData PersistentData { get; private set; }
        public string ChildID { get; private set; }
        public LevelParameters LevelParameters { get; private set; }
        public CampaignData CurrentCampaignData { get; private set; }
        public FlyAngryStartMenuState State { get; private set; }
        /// <summary>
        /// StartGame and PlayNext replace this with a new instance when it is not null, so the team
        /// selection and bonus of the last round are dropped.
        /// </summary>
        public CurrentGameInfo CurrentGameInfo = new CurrentGameInfo();

        public override int FluxStoreID
        {
            get
            {
                return 0;
            }
        }
        public override IFluxDispatcher Dispatcher
        {
            get
            {
                return ABDispatcher.Instance;
            }
        }

        /// <summary>
        /// The cooldown is in minutes. ToyBonusUsed converts it to seconds, so 5 * 60 gives 300.
        /// </summary>
        public int BonusCooldownMinutes
        {
            get
            {
                return 5;
            }
        }

        public MKAppContextData AppContextData { get; private set; }
        public bool LanguageInitialized { get; private set; }

        protected override bool ShouldDestroyOnLoad()
        {
            return false;
        }

        /// <summary>
        /// Both states start at Logo, so an OpenMainMenu that arrives outside the game before any
        /// other state change returns to Logo.
        /// </summary>
        protected override void Initialize()
        {
            State = FlyAngryStartMenuState.Logo;
            _PreviousState = FlyAngryStartMenuState.Logo;

            // If the external interface has no app context delegate, the tester bridge is
            // initialized before GetAppContext is called on the next line.
            if (MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.LogError("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
            }

            AppContextData = MKExternalInterface.Instance.GetAppContext();

            // The child ID in string form is the key for loading the persistent data.
            ChildID = AppContextData.ChildID.ToString();

            this.PersistentData = PersistentData.Create(ChildID);
        }

        /// <summary>
        /// Runs as a coroutine. It acts only when the scanned code is not empty and is found in
        /// QRList; any other code does nothing.
        /// </summary>
        private IEnumerator Start()
        {
            if (!string.IsNullOrEmpty(AppContextData.ScannedQRCode)
             && QRList.ContainsKey(AppContextData.ScannedQRCode))
            {
                Debug.LogError("I should now unlock the following code: " + AppContextData.ScannedQRCode);

                FlierType fType = QRList[AppContextData.ScannedQRCode];

                // The flier is unlocked and tracked before the one-second wait. If the coroutine
                // stops during the wait, the unlock is still kept and only the OpenFlierUnlock
                // dispatch is lost.
                PersistentData.UnlockFlier(fType);

                MKExternalInterface.Instance.TrackAnalyticsEvent("AngryBirds",
                                                                 "UnlockCharacterWithQR",
                                                                 fType.ToString());

                yield return new WaitForSeconds(1f);

                ABDispatcher.Instance.Dispatch(new OpenFlierUnlock() { FlierType = fType });
            }
        }

        /// <summary>
        /// Before InitializeLocalization arrives, the code itself is returned, so "PLAY" gives
        /// "PLAY". After that, any exception from the lookup gives "Missing PLAY".
        /// </summary>
        public string GetLocalizationText(string code)
        {
            if (_LocalizationData == null)
            {
                return code;
            }

            try
            {
                return _LocalizationData[code];
            }
            catch
            {
                return "Missing " + code;
            }
        }

        /// <summary>
        /// Only the first branch whose type matches runs. Some branches emit no event, so listeners
        /// don't hear about PlayNext, FlierLanded or a localization change.
        /// </summary>
        public override void OnDispatch(IFluxAction action)
        {
            if (action is ShowBirdCollection)
            {
                State = FlyAngryStartMenuState.CollectionView;
                EmitChanges(new MainMenuStateChange());
            }
            else if (action is ShowUnlockMenu)
            {
                // The unlock menu opens only when exactly one touch is active. With no touch, or
                // with several fingers, the action is dropped.
                if (Input.touchCount == 1)
                {
                    EmitChanges(new ShowMainMenuUnlock() { FlierType = ((ShowUnlockMenu)action).FlierType });
                }
            }
            else if (action is ShowCampaingMenu)
            {
                // Saves the state so that OpenMainMenu outside the game can return to it.
                _PreviousState = State;
                State = FlyAngryStartMenuState.CampainView;
                EmitChanges(new MainMenuStateChange());
            }
            else if (action is StartGame)
            {
                _PreviousState = State;
                State = FlyAngryStartMenuState.StartingGame;
                if (CurrentGameInfo != null)
                {
                    CurrentGameInfo = new CurrentGameInfo(); 
                }
                LevelParameters = ((StartGame)action).Parameters;
                // Cleared first so that a StartGame without Parameters leaves no stale campaign
                // data.
                CurrentCampaignData = null;
                if (LevelParameters != null)
                {
                    CurrentCampaignData = PersistentData.GetCampaignLevelData(LevelParameters.LevelID);
                    // A level with no data is registered with zero values and then read back. This
                    // keeps CurrentCampaignData set for later actions such as ToyBonusUsed.
                    if (CurrentCampaignData == null)
                    {
                        PersistentData.RegisterCampaignLevel(LevelParameters.LevelID,
                                                             0,
                                                             0);

                        CurrentCampaignData = PersistentData.GetCampaignLevelData(LevelParameters.LevelID);
                    }
                }
                EmitChanges(new MainMenuStateChange());
            }
            else if (action is PlayNext)
            {
                // Unlike StartGame, this branch does not save _PreviousState, keeps the old
                // CurrentCampaignData when Parameters is null, and emits no change event.
                if (CurrentGameInfo != null)
                {
                    CurrentGameInfo = new CurrentGameInfo();
                }
                State = FlyAngryStartMenuState.StartingGame;

                LevelParameters = ((PlayNext)action).Parameters;
                if (LevelParameters != null)
                {
                    CurrentCampaignData = PersistentData.GetCampaignLevelData(LevelParameters.LevelID);
                    if (CurrentCampaignData == null)
                    {
                        PersistentData.RegisterCampaignLevel(LevelParameters.LevelID,
                                                             0,
                                                             0);

                        CurrentCampaignData = PersistentData.GetCampaignLevelData(LevelParameters.LevelID);
                    }
                }
            }
            else if (action is FlierLanded)
            {
                // Without level parameters there is no next level to register, so the action is
                // only logged.
                if (LevelParameters == null)
                {
                    Debug.LogError("LevelParameters was null.. editor?");
                    return;
                }

                // Registers the next level so it can be played. For example, landing in level 4
                // registers level 5 with zero values if it has no data yet. Data that already
                // exists is left as it is.
                int levelID = LevelParameters.LevelID + 1;

                if (PersistentData.GetCampaignLevelData(levelID) == null)
                {
                    PersistentData.RegisterCampaignLevel(levelID,
                                                         0,
                                                         0);
                }
            }
            else if (action is StartQR)
            {
                // State stays unchanged here. Only the return target is set, so the next
                // OpenMainMenu outside the game goes to the collection view.
                _PreviousState = FlyAngryStartMenuState.CollectionView;
                EmitChanges(new MainMenuStateChange());
            }
            else if (action is InitializeLocalization)
            {
                _LocalizationData = ((InitializeLocalization)action).LocalizationData;
                LanguageInitialized = true;

            }
            else if (action is TeamSelectionUpdate)
            {
                CurrentGameInfo.CurrentSelection = ((TeamSelectionUpdate)action).FlierList;
            }
            else if (action is ToyBonusUsed)
            {
                // Needs CurrentCampaignData to be set. Time.time counts seconds since the game
                // started, so a bonus used at 120 seconds resets at 420.
                CurrentCampaignData.BonusResetTime = Time.time + BonusCooldownMinutes * 60;
                CurrentGameInfo.UnlockedBonus = ((ToyBonusUsed)action).BonusType;
            }
            else if (action is ToyDetected)
            {
                // A toy counts only when it is detected in the Logo or campaign view state.
                // Detections in other states leave ToyUsed false.
                if (ToyUsed == false
                 && (State == FlyAngryStartMenuState.Logo || State == FlyAngryStartMenuState.CampainView))
                {
                    ToyUsed = true;
                    MKExternalInterface.Instance.TrackAnalyticsEvent("AngryBirds", "KeyKeyToyUsed", "");
                }
            }
            else if (action is UnlockFlierQR)
            {
                QRUnlockFlierInfo info = ((UnlockFlierQR)action).FlierInfo;

                if (info != null)
                {
                    // Codes not in QRList return early, with no unlock, no analytics and no
                    // events.
                    if (!QRList.ContainsKey(info.QRCode))
                    {
                        return;
                    }

                    FlierType unlockedType = QRList[info.QRCode];
                    PersistentData.UnlockFlier(unlockedType);

                    MKExternalInterface.Instance.TrackAnalyticsEvent("AngryBirds",
                                                                     "UnlockCharacterWithQR",
                                                                     unlockedType.ToString());
                    // The menu refresh is emitted before the unlock event.
                    EmitChanges(new MainMenuStateChange());
                    EmitChanges(new BirdUnlockedEvent() { FlierType = unlockedType });
                }
            }
            else if (action is UnlockFlierStar)
            {
                StarUnlockFlierInfo info = ((UnlockFlierStar)action).FlierInfo;

                if (info != null)
                {
                    FlierData persistentFlierData = PersistentData.GetFlierData(info.FlierType);

                    int currentStars = MKExternalInterface.Instance.GetStars();

                    // Stars are spent only when there are enough. With 10 stars, a cost of 15 does
                    // nothing and emits nothing, while a cost of 10 spends all 10 and unlocks the
                    // flier.
                    if (currentStars >= info.Cost)
                    {
                        MKExternalInterface.Instance.UseStars(info.Cost, "AB - Unlock Character");
                        PersistentData.UnlockFlier(info.FlierType);

                        MKExternalInterface.Instance.TrackAnalyticsEvent("AngryBirds",
                                                                         "UnlockCharacterWithStars",
                                                                         info.FlierType.ToString());
                        EmitChanges(new BirdUnlockedEvent() { FlierType = info.FlierType });
                    }
                }
            }
            else if (action is ToyOnBoardingShown)
            {
                // Sets the session flag and also records the onboarding in the persisted count.
                _ToyOnboardingShown = true;
                PersistentData.RegisterToyOnBoarding();
            }
            else if (action is OpenMainMenu)
            {
                // Inside the game, this goes to the campaign view and sets the collection view as
                // the return target. Outside the game, it restores the saved state.
                if (GameNavigationStore.Instance.CurrentNavigationState == GameNavigationStore.GameNavigationState.Game)
                {
                    State = FlyAngryStartMenuState.CampainView;
                    _PreviousState = FlyAngryStartMenuState.CollectionView;
                }
                else
                {
                    State = _PreviousState;
                }

                EmitChanges(new MainMenuStateChange());
            }
        }

        /// <summary>
        /// A debug helper. It acts only when no campaign data is set, registers the given level
        /// with zero values, and reads it back.
        /// </summary>
        public void DebugCreateCurrentCampaignData(int level = 0)
        {
            if (CurrentCampaignData == null)
            {
                PersistentData.RegisterCampaignLevel(level,
                                     0,
                                     0);

                CurrentCampaignData = PersistentData.GetCampaignLevelData(level);

            }
        }

        /// <summary>
        /// Returns false once onboarding has been shown in this session or once the persisted count
        /// reaches 3. With a count of 2 it returns true, and with 3 it returns false.
        /// </summary>
        public bool CanShowToyOnboarding()
        {
            if (_ToyOnboardingShown)
            {
                return false;
            }
            if(PersistentData.ToyOnboardingCount >= 3)
            {
                return false;
            }

            return true;
        }

        public override void Dispose()
        {
            base.Dispose();

            // After the base dispose, a new empty GameObject is created and this store's transform
            // is moved under it.
            GameObject go = new GameObject();
            transform.SetParent(go.transform);
        }
    }

    /// <summary>
    /// Data for one round: the chosen team and an optional bonus, where null means no bonus was
    /// unlocked this round.
    /// </summary>
    public class CurrentGameInfo
    {
        public List<FlierType> CurrentSelection;
        public ToyBonusType? UnlockedBonus;

        public CurrentGameInfo()
        {
            // The list starts empty rather than null, so readers can go through it before
            // TeamSelectionUpdate replaces it.
            CurrentSelection = new List<FlierType>();
        }
    }
}

/*
 * Holds the start-menu state, the per-child save and the map from scanned QR code strings to
 * vehicle types, as a single Flux store. Initialize reads the app context, setting up the tester
 * bridge if no provider exists. It then loads the save for that child and unlocks a vehicle if the
 * launch context carries a known QR code. OnDispatch handles every action. It moves State and
 * _PreviousState, sets the selected vehicle and current level, writes unlocks and campaign entries
 * to PersistentData, and emits CRMainMenuStateChange so observers redraw. CROpenMainMenu later
 * restores the state kept in _PreviousState.
 */
using System;
using DG.Tweening;
using FluxUnity;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using MKInterfaceTester = PeldaNor.MKInterfaceTester;

namespace GarneLia
{
    /// <summary>
    /// Marked Serializable so Unity can store QRList, the field typed with it, and fill it in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class VehicleQRCodeDictionary : SDictionary<string, VehicleType>
    {
    }
    public class CRConfigurationStore : FluxBaseMonoBehaviourStore<CRConfigurationStore>
    {
        /// <summary>
        /// Keys are QR code strings as scanned. Both Initialize and the UnlockVehicleQR action look
        /// codes up here, and a code that is not a key unlocks nothing.
        /// </summary>
        public VehicleQRCodeDictionary QRList;

        public CRConfigurationStore Config { get; private set; }
        public PersistentData PersistentData { get; private set; }
        public string ChildID { get; private set; }

        public LevelParameters LevelParameters { get; private set; }

        public CampaignData CurrentCampaignData { get; private set; }

        /// <summary>
        /// State is the view the start menu shows. _PreviousState is the view CROpenMainMenu
        /// returns to when the player is not coming back from a game.
        /// </summary>
        public CRStartMenuState State { get; private set; }
        private CRStartMenuState _PreviousState;

        public override int FluxStoreID
        {
            get { return 0; }
        }
        
        public override IFluxDispatcher Dispatcher
        {
            get { return FluxDispatcher<CRDispatcher>.Instance; }
        }
        public int BonusCooldownMinutes { get { return 5; } }

        public MKExternal.MKAppContextData AppContextData { get; private set; }

        private LocalizationData _LocalizationData;
        public bool LanguageInitialized { get; private set; }
        public VehicleType SelectedVehicleType { get; private set; }

        protected override bool ShouldDestroyOnLoad()
        {
            return false;
        }

        protected override void Initialize()
        {
            
            Debug.LogError("Initializing GarneLia");
            // Both start at the campaign view, so a CROpenMainMenu before any other action lands
            // on the campaign view.
            _PreviousState = State = CRStartMenuState.CampainView;
            
            // With no app-context provider, the tester is initialized and given a save folder, so
            // the GetAppContext call below has something to run.
            if (MKExternal.MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.LogError("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
                MKInterfaceTester.Instance.SaveFolder = "ObdeLia";
            }
            AppContextData = MKExternal.MKExternalInterface.Instance.GetAppContext();
           
            // The save is per child, so ChildID is set before the save is read.
            ChildID = AppContextData.ChildID.ToString();
            PersistentData = PersistentData.Create(ChildID, AppContextData.ContentSavePath);

            // The empty check runs first, so a context without a scanned code skips the lookup. A
            // code missing from QRList is ignored. A match is saved as unlocked, tracked, and then
            // announced with OpenVehicleUnlock.
            if (!string.IsNullOrEmpty(AppContextData.ScannedQRCode) && QRList.ContainsKey(AppContextData.ScannedQRCode))
            {
                Debug.LogError("I should now unlock the following code: " + AppContextData.ScannedQRCode);
                var vehType = QRList[AppContextData.ScannedQRCode];
                PersistentData.UnlockVehicle(vehType);
                MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("ObdeLia", "UnlockVehicleWithQR", vehType.ToString());
                FluxDispatcher<CRDispatcher>.Instance.Dispatch(new OpenVehicleUnlock()
                {
                    VehicleType = vehType
                });
            }
        }

        /// <summary>
        /// Returns the key itself until InitializeLocalization has arrived. After that, any
        /// exception thrown by the lookup is caught and turned into text, so a failing lookup of
        /// "PLAY" gives "Missing PLAY".
        /// </summary>
        public string GetLocalizationText(string code)
        {
            if (_LocalizationData == null) return code;

            try
            {

                return _LocalizationData[code];
            }
            catch
            {
                return "Missing " + code;
            }
        }

        public override void OnDispatch(IFluxAction action)
        {
            // Going to the collection leaves _PreviousState as it was.
            if (action is CRShowVehicleCollection)
            {
                State = CRStartMenuState.CollectionView;
                EmitChanges(new CRMainMenuStateChange());
            }
            else if (action is ShowUnlockMenu)
            {
                // The unlock menu is only emitted when exactly one touch is down; with zero or
                // several touches the request is dropped.
                if (Input.touchCount == 1)
                {
                    EmitChanges(new ShowMainMenuUnlock
                    {
                        VehicleType = ((ShowUnlockMenu) action).VehicleType
                    });
                }
                
            }
            else if (action is CRShowCampaingMenu)
            {
                SelectedVehicleType = ((CRShowCampaingMenu) action).VehicleType;
                // The current view is kept before switching, so CROpenMainMenu outside a game can
                // return to it.
                _PreviousState = State;
                State = CRStartMenuState.CampainView;
                EmitChanges(new CRMainMenuStateChange());
            }
            else if (action is CRStartGame)
            {
                _PreviousState = State;
                State = CRStartMenuState.StartingGame;
                LevelParameters = ((CRStartGame)action).Parameters;
                // Cleared first, so a start without parameters does not keep the previous level's
                // campaign data.
                CurrentCampaignData = null;
                if (LevelParameters != null)
                {
                    // A level with no save entry is registered with -1 and then read again, so the
                    // store holds the new entry once registration has stored it.
                    CurrentCampaignData = PersistentData.GetCampaignLevelData(LevelParameters.LevelID);
                    if (CurrentCampaignData == null)
                    {
                        PersistentData.RegisterCampaignLevel(LevelParameters.LevelID, -1);
                        CurrentCampaignData = PersistentData.GetCampaignLevelData(LevelParameters.LevelID);
                    }
                }
    
                EmitChanges(new CRMainMenuStateChange());
            }
            else if (action is PlayNext)
            {
                // Unlike CRStartGame, this leaves _PreviousState alone, does not clear
                // CurrentCampaignData and emits no change.
                State = CRStartMenuState.StartingGame;
                LevelParameters = ((PlayNext)action).Parameters;
                if (LevelParameters != null)
                {
                    CurrentCampaignData = PersistentData.GetCampaignLevelData(LevelParameters.LevelID);
                    if (CurrentCampaignData == null)
                    {
                        PersistentData.RegisterCampaignLevel(LevelParameters.LevelID, -1);
                        CurrentCampaignData = PersistentData.GetCampaignLevelData(LevelParameters.LevelID);
                    }
                }
            }
            else if (action is CRVehicleReachedEnd)
            {
                
                // Without LevelParameters nothing can be registered, so the action is only logged.
                if (LevelParameters == null)
                {
                    Debug.LogError("LevelParameters was null.. editor?");
                    return;
                }
                // Reaching the end registers the following level if it has no entry. For example,
                // finishing level 3 registers level 4 with -1, and an existing level 4 keeps its
                // data.
                var nextLevelID = LevelParameters.LevelID + 1;
                var data = PersistentData.GetCampaignLevelData(nextLevelID);
                if (data == null)
                {
                    PersistentData.RegisterCampaignLevel(nextLevelID, -1);
                }
            }
            else if (action is StartQR)
            {
                // Only the return target changes: State stays as it is, and the next
                // CROpenMainMenu outside a game goes to the collection view.
                _PreviousState = CRStartMenuState.CollectionView;
                EmitChanges(new CRMainMenuStateChange());
            }
            else if (action is InitializeLocalization)
            {
                _LocalizationData = ((InitializeLocalization) action).LocalizationData;
                // From here on GetLocalizationText looks codes up instead of echoing them.
                LanguageInitialized = true;
            }
            else if (action is UnlockVehicleQR)
            {
               
                var vehInfo = ((UnlockVehicleQR) action).VehicleInfo;
            
                if (vehInfo != null)
                {
                    // An unknown code returns before any save, analytics or state change.
                    if(!QRList.ContainsKey(vehInfo.QRCode)) return;
                    var vehType = QRList[vehInfo.QRCode];
                    PersistentData.UnlockVehicle(vehType);
                    MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("ObdeLia", "UnlockVehicleWithQR", vehType.ToString());
                    
                    // After the unlock the menu shows the campaign for the new vehicle, and going
                    // back leads to the collection.
                    SelectedVehicleType = vehType;
                    _PreviousState = CRStartMenuState.CollectionView;
                    State = CRStartMenuState.CampainView;
                    EmitChanges(new CRMainMenuStateChange());
                    EmitChanges(new VehicleUnlockedEvent()
                    {
                        VehicleType = vehType
                    });
                }
               
            }
            else if (action is UnlockVehicleStar)
            {
          
                Debug.LogError("Unlocking...");
                var vehInfo = ((UnlockVehicleStar) action).VehicleInfo;
                if (vehInfo != null)
                {
                    // The star balance comes from the external interface. With fewer stars than
                    // the cost, nothing happens, and the stars are spent before the unlock is
                    // saved.
                    if (MKExternal.MKExternalInterface.Instance.GetStars() >= vehInfo.Cost)
                    {
                        Debug.LogError("Unlocking: " + vehInfo.VehicleType);
                        MKExternal.MKExternalInterface.Instance.UseStars(vehInfo.Cost, "ObdeLia - Unlock Vehicle");
                        PersistentData.UnlockVehicle(vehInfo.VehicleType);
                        MKExternal.MKExternalInterface.Instance.TrackAnalyticsEvent("ObdeLia", "UnlockVehicleWithStars", vehInfo.VehicleType.ToString());
                        // As on the QR path, the selection and state are set before the menu
                        // change and the unlock event go out.
                        SelectedVehicleType = vehInfo.VehicleType;
                        _PreviousState = CRStartMenuState.CollectionView;
                        State = CRStartMenuState.CampainView;
                        EmitChanges(new CRMainMenuStateChange());
                        EmitChanges(new VehicleUnlockedEvent()
                        {
                            VehicleType = vehInfo.VehicleType
                        });
                       
                    }
                }
            }
            else if (action is CROpenMainMenu)
            {
                // Coming from a game always lands on the campaign view with the collection as the
                // back target. Otherwise the saved view is restored. For example, after StartQR
                // from the campaign view, State is the campaign and _PreviousState the collection,
                // so this shows the collection.
                if (FluxBaseMonoBehaviourStore<CRNavigationStore>.Instance.CurrentNavigationState == CRNavigationStore.GameNavigationState.Game)
                {
                    State = CRStartMenuState.CampainView;
                    _PreviousState = CRStartMenuState.CollectionView;
                }
                else
                {
                    State = _PreviousState;
                }
                EmitChanges(new CRMainMenuStateChange());
            }
        }

        /// <summary>
        /// Creates campaign data only when none is held, registering the level with 0 rather than
        /// the -1 the actions use.
        /// </summary>
        public void DebugCreateCurrentCampaignData(int level = 0)
        {
            if (CurrentCampaignData == null)
            {
                PersistentData.RegisterCampaignLevel(level, 0);
                CurrentCampaignData = PersistentData.GetCampaignLevelData(level);
            }
        }


        public override void Dispose()
        {
            base.Dispose();
            // After the base dispose, the store's transform is parented under a new empty
            // GameObject.
            var GO = new GameObject();
            transform.SetParent(GO.transform);
        }
    }
}

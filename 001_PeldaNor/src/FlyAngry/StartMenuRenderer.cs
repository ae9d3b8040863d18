/*
 * Runs the start menu: the bird collection view, bird unlocking, the QR reader entry and closing
 * the game. It listens to the configuration store, and on each refresh either shows the collection
 * with its own camera and canvas setup or hides it and sets up the in-game view. Initialize reads
 * persisted unlock counts to mark each bird in the collection as locked or unlocked. Unlock and QR
 * actions go through dispatcher events or the external interface instead of changing state here.
 */
using FluxUnity;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PeldaNor;
using MKExternal;
using TMPro;
using UnityEngine.UI;

namespace FlyAngry
{
    public class StartMenuRenderer : FluxBaseRenderer
    {
        /// <summary>
        /// Portrait data per bird type.
        /// </summary>
        public FlierPortraitDB PortraitDB;
        public GameObject Root;

        public Transform BirdContainer;
        public StarBirdUnlockControl UnlockMenu;

        public Canvas GameCanvas;

        public GameObject LoadScreen;
        
        private FlyAngryConfigurationStore _Store;
        private bool _Uregistered;

        /// <summary>
        /// Collection entries found under BirdContainer; built in Start and rebuilt in Refresh if
        /// still null.
        /// </summary>
        private List<FlierCollectionControl> _FlierList;
        public LocalizationHub LocalizationHub;
        
        private void Start()
        {
            Screen.orientation = ScreenOrientation.Portrait;
            _Store = FlyAngryConfigurationStore.Instance;
            _Store.RegisterObserver(this);
            Initialize();
            
            // Localization is requested once per store: later scene loads skip it once the store
            // reports a language.
            if (!_Store.LanguageInitialized)
            {
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new InitializeLocalization
                                                                   {LocalizationData = LocalizationHub.GetLocalization(_Store.AppContextData.LanguageCode)});
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            // Root is visible only in the collection view, the one state this menu draws.
            Root.SetActive(_Store.State == FlyAngryStartMenuState.CollectionView);

            if (_Store.State == FlyAngryStartMenuState.CollectionView)
            {
                Root.SetActive(true);
                GameCanvas.planeDistance = 15;
                GameCanvas.renderMode = RenderMode.ScreenSpaceCamera;
                // Camera pose for the collection view; the in-game view in the else branch uses
                // its own pose.
                Camera.main.transform.position = new Vector3(0, 22.5f, -1040);
                var rot = Camera.main.transform.rotation;
                rot.eulerAngles = new Vector3(25, 0, 0);
                Camera.main.transform.rotation = rot;

                if (refreshEvent is ShowMainMenuUnlock)
                {
                    var flierType = (refreshEvent as ShowMainMenuUnlock).FlierType;
                    var flierData =
                        FlyAngryConfigurationStore.Instance.PersistentData.GetFlierData(flierType);
                    var preco = FlyAngryConfigurationStore.Instance.PersistentData.GetFlierUnlockCost();

                    // Opens the unlock dialog with the bird type, the unlock cost and the player's
                    // current stars.
                    UnlockMenu.Open(flierType, preco, MKExternalInterface.Instance.GetStars());
                } else if (refreshEvent is BirdUnlockedEvent)
                {
                    var uEvent = (refreshEvent as BirdUnlockedEvent);
                    var fType = uEvent.FlierType;
                    // Every collection entry of the unlocked type gets the delayed unlock, not
                    // only the first match.
                    for (int i = 0; i < _FlierList.Count; i++)
                    {
                        var flierData =
                            _Store.PersistentData.GetFlierData(_FlierList[i].FlierType);
                        if (_FlierList[i].FlierType == fType)
                        {
                            StartCoroutine(DelayedUlock(_FlierList[i]));
                        }   
                    }
                }
                else if (_FlierList == null)
                {
                    Initialize();
                }
            }
            else
            {
                // Any other state hands the screen to the game: overlay canvas and a camera 4.5
                // above and 1 behind the origin, pitched 45 degrees.
                GameCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                Root.SetActive(false);
                GameCanvas.planeDistance = 5f;
                Camera.main.transform.position = new Vector3(0, 4.5f, -1);
                var rot = Camera.main.transform.rotation;
                rot.eulerAngles = new Vector3(45, 0, 0);
                Camera.main.transform.rotation = rot;
            }
        }

        public void CloseGame()
        {
            // The store is disposed before the external app is closed and the transition object
            // removed.
            _Store.Dispose();

            MKExternalInterface.Instance.CloseExternalApp.Invoke();
            
            AngrySceneTransitionRenderer.Instance.DestroyMe();
        }
        private IEnumerator DelayedUlock(FlierCollectionControl fcc)
        {
            // Waits half a second so the unlock plays after the dialog has closed.
            yield return new WaitForSeconds(0.5f);
            fcc.ToggleLock(true, true);

        }
        public void OpenQR()
        {
            // The reader is opened only when camera permission is granted; the string is the
            // message key passed to the permission helper.
            PeldaNorPermissions.RunIfPermitted(SendOpenQRReaderAction, DevicePermission.Camera,
                                  "NO_CAMERA_AUTHORIZED");

        }

        private void SendOpenQRReaderAction()
        {
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenQR());
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new StartQR());
            // The load screen is shown after both QR events are dispatched.
            LoadScreen.SetActive(true);
        }
        
        public void OpenModeSelection()
        {
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new ShowCampaingMenu());
        }

        private void Initialize()
        {
            _FlierList = new List<FlierCollectionControl>();
            // Only direct children of BirdContainer with a FlierCollectionControl become entries.
            for (int i = 0; i < BirdContainer.childCount; i++)
            {
                var fcc = BirdContainer.GetChild(i).GetComponent<FlierCollectionControl>();
                if (fcc != null)
                {
                    var flierData = _Store.PersistentData.GetFlierData(fcc.FlierType);
                    if (flierData != null)
                    {
                        // A bird counts as unlocked once its unlock count is above zero; birds
                        // with no saved data are shown locked.
                        fcc.ToggleLock(flierData.UnlockedCount > 0);
                    }
                    else
                    {
                        fcc.ToggleLock(false);
                    }

                    _FlierList.Add(fcc);
                }
            }
        }

        private void UpdateBirds()
        {
            for (int i = 0; i < _FlierList.Count; i++)
            {
                var flierData =
                    _Store.PersistentData.GetFlierData(_FlierList[i].FlierType);
                if (flierData != null)
                {
                    _FlierList[i].ToggleLock(flierData.UnlockedCount > 0);
                }
                else
                {
                    _FlierList[i].ToggleLock(false);
                }
            }
        }
        
        private void OnDestroy()
        {
            if (!_Uregistered)
            {
                _Uregistered = true;

                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }
    }
}

/*
 * Controls the hub's top-level buttons, observing the catalog, hub navigator and app config
 * stores. When the camera intro finishes, or at Start if it was already seen, UpdateButtons shows
 * the standard set. It picks either the daily surprise or the planet button, and shows new-content
 * or no-internet according to connectivity. Refresh reacts to internet, panel-state and
 * new-content events. Entering the Waka screen hides everything except a close button, and going
 * from Waka to no screen restores the standard set. Each button dispatches a Flux event, mostly
 * opening a hub panel.
 */
using FluxUnity;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class HubUILevel1_BackLayerRenderer : FluxBaseRenderer
    {
        [SerializeField] private Button _AvatarPortaitButton;
        [SerializeField] private Button _AvatarEditButton;
        [SerializeField] private Button _NoInternetButton;
        [SerializeField] private Button _NewContentButton;
        [SerializeField] private Button _PlanetButton;
        [SerializeField] private Button _DailySurpriseButton;
        [SerializeField] private Button _SurpriseryButton;
        [SerializeField] private Button _PrivacyPolicyButton;
        [SerializeField] private Button _ParentGateButton;
        [SerializeField] private Button _CloseWakkaButton;

        [SerializeField] private Animator _AvatarEditButtonAnimator;

        /// <summary>
        /// Makes OnDestroy unregister the observers only once.
        /// </summary>
        bool _Unregistered;

        const string PRESSED = "Pressed";

        /// <summary>
        /// Set by UpdateButtons; until then new-content updates leave the button alone.
        /// </summary>
        bool _IntroFinished;
        /// <summary>
        /// Makes the Waka hide-all run once on entry; the restore runs only when leaving Waka for
        /// HubScreenState.None.
        /// </summary>
        bool _WakaMode;

        void Start()
        {
            _WakaMode = false;

            // Refresh receives the events of these three stores, so all three must be registered
            // for the button rules below to react.
            FluxBaseMonoBehaviourStore<CatalogStore>.Instance.RegisterObserver(this);
            FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.RegisterObserver(this);
            FluxBaseStore<AppConfigStore>.Instance.RegisterObserver(this);             

            _AvatarPortaitButton.onClick.AddListener(OnAvatarPortraitClicked);
            _AvatarEditButton.onClick.AddListener(OnAvatarEditClicked);
            _NoInternetButton.onClick.AddListener(OnNoInternetClicked);
            _NewContentButton.onClick.AddListener(OnNewContentClicked);
            _PlanetButton.onClick.AddListener(OnPlanetClicked);
            _DailySurpriseButton.onClick.AddListener(OnDailySurpriseClicked);
            _SurpriseryButton.onClick.AddListener(OnSurpriseryClicked);
            _PrivacyPolicyButton.onClick.AddListener(OnPrivacyPolicyClicked);
            _ParentGateButton.onClick.AddListener(OnParentGateClicked);
            _CloseWakkaButton.onClick.AddListener(OnClosedWakkaClicked);

            //for the cases when intro animation was already seen (player comes back from village)
            if (HubNavigatorStore.IntroAlreadySeen)
            {
                UpdateButtons();
            }            
        }

        void OnDestroy()
        {
            //For some reason Ondestroy is called sometimes twice in the inspector.
            if (!_Unregistered)
            {
                // Each store is checked before use because it may already be gone during teardown.
                if (FluxBaseMonoBehaviourStore<CatalogStore>.InstanceExists)
                    FluxBaseMonoBehaviourStore<CatalogStore>.Instance.UnregisterObserver(this);
                if (FluxBaseStore<AppConfigStore>.Instance != null)
                    FluxBaseStore<AppConfigStore>.Instance.UnregisterObserver(this);
                if (FluxBaseMonoBehaviourStore<HubNavigatorStore>.InstanceExists)
                    FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.UnregisterObserver(this);

                _Unregistered = true;
            }
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is MKHubCameraIntroFinished)
            {
                UpdateButtons();
            }
            else if (transition is MKInternetAvailabilityChanged)
            {
                var hasInternet = UnitySingleton<InternetChecker>.Instance.HasInternet;                
                // Only the no-internet button reacts here; the new-content button keeps its state
                // until the next catalog update or UpdateButtons.
                _NoInternetButton.gameObject.SetActive(!hasInternet);
            }
            else if (transition is MKHubPanelStateChanged)
            {                
                var hubScreenState = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.CurrentHubScreenState;

                // The edit button appears only on the avatar picker panel; any other panel change
                // hides it.
                bool showEditButton = hubScreenState == HubScreenState.AvatarPicker;
                _AvatarEditButton.gameObject.SetActive(showEditButton);

                //in Waka all leftover elements must disappear               
                if (!_WakaMode && hubScreenState == HubScreenState.Waka)
                {
                    // Entering Waka from any other state hides every button but the close one.
                    // Going from Waka to a state other than None keeps this layout.
                    _WakaMode = true;
                    _AvatarPortaitButton.gameObject.SetActive(false);
                    _AvatarEditButton.gameObject.SetActive(false);
                    _SurpriseryButton.gameObject.SetActive(false);
                    _PrivacyPolicyButton.gameObject.SetActive(false);
                    _ParentGateButton.gameObject.SetActive(false);
                    _DailySurpriseButton.gameObject.SetActive(false);
                    _PlanetButton.gameObject.SetActive(false);
                    _NewContentButton.gameObject.SetActive(false);

                    _CloseWakkaButton.gameObject.SetActive(true);
                } else if (_WakaMode && hubScreenState == HubScreenState.None)
                {
                    _WakaMode = false;
                    UpdateButtons();
                }
            }
            else if (transition is MKCatalogNewContentUpdated)
            {
                if (_IntroFinished)
                {
                    var showNewContent = FluxBaseMonoBehaviourStore<CatalogStore>.Instance.HasNewData;
                    var internet = UnitySingleton<InternetChecker>.Instance.HasInternet;

                    // Both conditions are required: new data while offline keeps the button
                    // hidden.
                    _NewContentButton.gameObject.SetActive(internet && showNewContent);
                }
            }
        }

        void UpdateButtons()
        {
            _IntroFinished = true;
            
            

            _AvatarPortaitButton.gameObject.SetActive(true);
            _SurpriseryButton.gameObject.SetActive(true);
            _PrivacyPolicyButton.gameObject.SetActive(true);
            _ParentGateButton.gameObject.SetActive(true);

            _CloseWakkaButton.gameObject.SetActive(false);

            var dailyUnlockedToday = FluxBaseStore<SurpriseryStore>.Instance.DailyUnlocked;            
            var surpriseOnce = FluxBaseStore<SurpriseryStore>.Instance.IsDailySurpriseAvailable();
            // The surprise shows only when available and not yet unlocked today. Otherwise the
            // planet button takes its place, so exactly one of the two is active.
            var showSurprise = !dailyUnlockedToday && surpriseOnce;

            var showNewContent = FluxBaseMonoBehaviourStore<CatalogStore>.Instance.HasNewData;
            var internet = UnitySingleton<InternetChecker>.Instance.HasInternet;


            _DailySurpriseButton.gameObject.SetActive(showSurprise);
            _PlanetButton.gameObject.SetActive(!showSurprise);
            _NewContentButton.gameObject.SetActive(internet && showNewContent);
            _NoInternetButton.gameObject.SetActive(!internet);
        }

        public void TriggerAvatarEditClick()
        {
            // Plays the pressed animation and then runs the same listeners as a real click, which
            // dispatches the avatar edit panel.
            _AvatarEditButtonAnimator.SetTrigger(PRESSED);
            _AvatarEditButton.onClick.Invoke();
        }

        #region Flux UI events


        void OnAvatarPortraitClicked()
        {
            var isGuest = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest;
            // Guests go to the avatar picker, other users to the profile list.
            var panel = isGuest ? HubScreenState.AvatarPicker : HubScreenState.ProfileList;

            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel { NewState = panel });
        }

        void OnAvatarEditClicked()
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel
            {
                NewState = HubScreenState.AvatarEdit
            });
        }

        void OnNoInternetClicked()
        {

        }

        void OnNewContentClicked()
        {
           FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel { NewState = HubScreenState.NewContent });
        }

        void OnPlanetClicked()
        {     
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenPlanet());
        }

        void OnDailySurpriseClicked()
        {
            // When offline it shows a localized network error instead of opening the surprise
            // machine.
            if (UnitySingleton<InternetChecker>.Instance.HasInternet)
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MkOpenSupMachine());
            }
            else
            {
                UnitySingleton<MessageBox>.Instance.ShowMessageAsync("", UnitySingleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"), false);                
            }
        }

        void OnSurpriseryClicked()
        {         
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenSup());
        }

        void OnPrivacyPolicyClicked()
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenPrivacyPolicy());
            // The button stays non-interactable for the coroutine's default 3 seconds after
            // dispatching.
            StartCoroutine(DisableButtonTemporarly(_PrivacyPolicyButton));
        }

        void OnParentGateClicked()
        {                      
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel { NewState = HubScreenState.ParentalGate });
        }

        void OnClosedWakkaClicked()
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKWakkaBubbleClose());
        }

        #endregion Flux UI events

        /// <summary>
        /// Turns interactable off, waits the given seconds of scaled time, then turns it back on.
        /// </summary>
        IEnumerator DisableButtonTemporarly(Button b, float time = 3f)
        {
            b.interactable = false;
            yield return new WaitForSeconds(time);
            b.interactable = true;
        }
    }
}

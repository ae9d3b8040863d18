/*
 * Shows, labels and hides the planet screen's resume button in response to store events. Start
 * registers this renderer as an observer of the PlanetStore singleton and fetches the localized
 * label. Refresh reads the store's UI and game states and then shows the button with that label,
 * leaves it as it is, or hides it. A click dispatches a resume action and hides the button.
 * OnDestroy unregisters at most once.
 */
using FluxUnity;
using MKExternal;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace Cynero.MK.Planet
{
    public class PlanetPlayButtonRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private Button _Root = null;
        [SerializeField]
        private TextMeshProUGUI _ButtonText = null;
        [SerializeField]
        private TextMeshProUGUI _ShadowText = null;
        [SerializeField]
        private Animator _Animator = null;

        PlanetPlayerState _State = PlanetPlayerState.None;

        const string ANIM_PLANET = "Planet_ON";

        const string LOC_CONTINUE = "PLANET_BTN_CONTINUE";

        /// <summary>
        /// Cached localized label; Refresh fetches it again if it is still null or empty when the
        /// button is about to be shown.
        /// </summary>
        string _LocContinue;

        private PlanetStore _Store;
        /// <summary>
        /// Set after unregistering, so that a second OnDestroy pass does not unregister again.
        /// </summary>
        private bool _Unregistered;

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<PlanetStore>.Instance;
            _Store.RegisterObserver(this);
            GetGameStrings();
        }

        private void OnDestroy()
        {
            // Unregisters only while the store singleton still exists and only the first time.
            if (!_Unregistered && FluxBaseMonoBehaviourStore<PlanetStore>.InstanceExists)
            {
                _Store.UnregisterObserver(this);
                _Unregistered = true;
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is PlanetChangeStateEvt)
            {
                // Planet UI with any game state other than Resume leaves the button as it is.
                if (_Store.CurrentUiState == PlanetUIState.Planet)
                {
                    if (_Store.CurrentGameState == PlanetGameState.Resume)
                    {                       
                        _Root.gameObject.SetActive(true);                      

                        if (string.IsNullOrEmpty(_LocContinue))
                        {
                            GetGameStrings();
                        }

                        _ButtonText.text = _LocContinue;
                        _ShadowText.text = _LocContinue;

                        _Animator.SetBool(ANIM_PLANET, false);
                    }
                }
                else if (_Store.CurrentUiState == PlanetUIState.Question)
                {
                    // The Question UI leaves the button's visibility untouched and only clears the
                    // animator flag.
                    _Animator.SetBool(ANIM_PLANET, false);
                }
                else if (_Store.CurrentUiState == PlanetUIState.Restart)
                {                    
                    _Root.gameObject.SetActive(false);
                }                  
            }            
            else
            {
                // Events other than state changes recompute visibility from scratch; for example,
                // Planet UI with NewGame hides the button, and only Planet UI with Resume shows
                // it.
                bool visible = _Store.CurrentUiState == PlanetUIState.Planet && _Store.CurrentGameState == PlanetGameState.Resume;
                _Root.gameObject.SetActive(visible);
            }
        }

        void GetGameStrings()
        {
            // The language code comes from the store's app context data, so the store must exist
            // before this is called.
            _LocContinue = MKExternalInterface.Instance.GetLocalizedString(LOC_CONTINUE, FluxBaseMonoBehaviourStore<PlanetStore>.Instance.AppContextData.LanguageCode);
        }

        /// <summary>
        /// Dispatches the resume action first and then deactivates the button, which stays hidden
        /// until a later Refresh shows it again.
        /// </summary>
        public void ProcessButtonClick()
        {
            FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetResumeGame());
            _Root.gameObject.SetActive(false);
        }
    }
}

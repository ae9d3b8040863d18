/*
 * Shows the previous/next drawing buttons over the drawing area and turns taps into gallery
 * selection actions on the shared dispatcher. Start registers the component with the MPStore
 * singleton, and OnDestroy unregisters it once, and only while the store still exists. On
 * MPStoreReady, Refresh wires the button listeners when the gallery holds more than one drawing
 * and otherwise hides the layer. On UI state changes it hides the layer for the 3D model view and
 * shows it again three seconds after the template view returns. After every event both buttons are
 * disabled while the store is replaying.
 */
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PriteVik
{
    public class MPMiddleLayerRenderer : FluxBaseRenderer
    {
        [Header("Buttons")]
        [SerializeField] private Button _PreviousDrawingButton;
        [SerializeField] private Button _NextDrawingButton;

        [Header("Audio")]
        [SerializeField] private AudioSource _TapAudioSource;
        [SerializeField] private GameObject _MiddleLayerRoot;
        [SerializeField] private Animator _CameraAnimator;

        /// <summary>
        /// Set on the first OnDestroy so the store is asked to unregister this observer at most
        /// once.
        /// </summary>
        private bool _Unregistered = false;

        private MPStore _Store;

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<MPStore>.Instance;
            _Store.RegisterObserver(this);
        }
        
        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                if (FluxBaseMonoBehaviourStore<MPStore>.InstanceExists)
                {
                    FluxBaseMonoBehaviourStore<MPStore>.Instance.UnregisterObserver(this);
                }
                _Unregistered = true;
            }
        }
        
        public override void Refresh(IFluxEvent transition)
        {
            if (transition is MPStoreReady)
            {
                Initialize();
            }
            else if(transition is MPUIStateChanged)
            {
                if(_Store.CurrentUIState == MPUIState.Model3D)
                {
                    _MiddleLayerRoot.SetActive(false);
                }
                if(_Store.CurrentUIState == MPUIState.Template)
                {
                    StartCoroutine(ShowButtons(3f));
                }
            }

            // Runs after every event, including ones not matched above, so button state always
            // follows the current replay flag.
            _PreviousDrawingButton.interactable = !_Store.IsReplaying;
            _NextDrawingButton.interactable = !_Store.IsReplaying;
        }
        
        private void Initialize()
        {
            if(_Store.Settings.Gallery.Drawings.Count > 1)
            {
                _PreviousDrawingButton.onClick.AddListener(OnPreviousButtonClicked);
                _NextDrawingButton.onClick.AddListener(OnNextButtonClicked);
            }
            else
            {
                _MiddleLayerRoot.SetActive(false);
            }
        }

        private System.Collections.IEnumerator ShowButtons(float delay)
        {
            // Uses the same threshold as Initialize: a one-drawing gallery never had listeners
            // wired, so its layer stays hidden.
            if (_Store.Settings.Gallery.Drawings.Count < 2)
            { 

                yield break;
			}
            yield return new WaitForSeconds(delay);
            _MiddleLayerRoot.SetActive(true);
        }

        private void OnPreviousButtonClicked()
        {
            // The tap sound plays even when the store blocks actions; only the dispatch is
            // skipped.
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);

            if (!_Store.CanExecuteActions)
            {
	            return;
            }
            MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
            dispatcher.Dispatch(new MPGallerySelectPrevDrawing());
        }

        private void OnNextButtonClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            
            if (!_Store.CanExecuteActions)
            {
	            return;
            }
            MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
            dispatcher.Dispatch(new MPGallerySelectNextDrawing());
        }
    }
}

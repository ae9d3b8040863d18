using FluxUnity;
using MKExternal;
using UnityEngine;
using UnityEngine.UI;

namespace MeldeRia
{
    public class PPTopLayerRenderer : FluxBaseRenderer
    {
        #region Fields

        [SerializeField]
        private Button _ScreenshotButton;
        [SerializeField]
        private Button _SwapCameraButton;
        [SerializeField]
        private Button _ResetButton;
        [SerializeField]
        private Button _ColorPickerButton;
        [SerializeField]
        private Button _PencilButton;
        [SerializeField]
        private Button _RubberButton;
        [SerializeField]
        private Button _PlayButton;
        [SerializeField]
        private Button _NextButton;
        [SerializeField]
        private Button _PrevButton;
        [SerializeField]
        private Button _CloseBtn;
        [SerializeField]
        private Image _ColorPickerImage;
        [SerializeField]
        private AudioSource _TapAudioSource;
        [SerializeField]
        private Animator _CameraAnimator;

        [SerializeField]
        private UnityEngine.UI.GridLayoutGroup _LeftGroup;

        [SerializeField]
        private UnityEngine.UI.GridLayoutGroup _RightGroup;

        [SerializeField]
        private UnityEngine.UI.GridLayoutGroup _MiddleGroup;

        private bool _Unregistered;

        private PPStore _Store;

        #endregion

        #region MonoBehaviour Lifecycle

        /// <summary>
        /// MonoBehaviour Start Lifecycle method. Registers with the store, hooks up the close button
        /// and enlarges the button cells on wide screens.
        /// </summary>
        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<PPStore>.Instance;
            _Store.RegisterObserver(this);
            // The close button is wired in Start, unlike the other buttons, so closing back to the
            // host app works before the camera animation finishes.
            _CloseBtn.onClick.AddListener(OnCloseClicked);
            // Aspect ratios above 1.35 (for example 1920x1080 gives about 1.78, while 1024x768
            // gives about 1.33) count as wide, and the three button grids get 140x140 cells.
            if ((float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height > 1.35f)
            {
                var newSize = new UnityEngine.Vector2(140,140);
                _LeftGroup.cellSize = newSize;
                _RightGroup.cellSize = newSize;
                _MiddleGroup.cellSize = newSize;
            }
        }

        /// <summary>
        /// MonoBehaviour OnDestroy Lifecycle method. Handles unregistering from store if it is still alive.
        /// </summary>
        private void OnDestroy()
        {
            // The flag keeps a second OnDestroy pass from unregistering twice.
            if (!_Unregistered)
            {
                //This safety check is for when changing scenes and the exit button dispatches
                //Before the Monobehaviour has been destroyed
                if (FluxBaseMonoBehaviourStore<PPStore>.InstanceExists)
                {
                    // The store may already be gone when the scene changes, so unregistering only
                    // happens while an instance still exists.
                    FluxBaseMonoBehaviourStore<PPStore>.Instance.UnregisterObserver(this);
                }

                _Unregistered = true;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Refresh callback overriden from Flux. Receieves Flux update with the current IFluxEvent state
        /// to determine what to do next.
        /// </summary>
        /// <param name="transition">IFluxEvent state of store update</param>
        public override void Refresh(IFluxEvent transition)
        {
            if (transition is PPColorPicked)
            {
                // The swatch is refreshed from the store after each pick, so the store stays the
                // single source of the current colour.
                _ColorPickerImage.color = _Store.CurrentColor;
            }
            else if (transition is PPCameraAnimFinished)
            {
                Initialize();
            }
            else if (transition is PPUIStateChanged)
            {
                // Only the Main (painting) and CameraFeed states change the colour picker here.
                // Other UI states leave it as it was.
                if (_Store.CurrentUIState == PPUIState.Main)
                {
                    _ColorPickerButton.gameObject.SetActive(true);
                }
                else if (_Store.CurrentUIState == PPUIState.CameraFeed)
                {
                    _ColorPickerButton.gameObject.SetActive(false);
                }
            }
            else if (transition is PPPhotographyTaken)
            {
                // Taking a photo and resetting both change the UI state, so visibility is
                // recomputed from the store.
                UpdateButtons();
            }
            else if (transition is PPResetDrawing)
            {
                UpdateButtons();
            }
            else if (transition is PPStartedReplay)
            {
                // The animator's Play flag follows the store's replay start and end events rather
                // than the play button, so it covers replays started from anywhere.
                _CameraAnimator.SetBool("Play", true);
            }
            else if (transition is PPEndedReplay)
            {
                _CameraAnimator.SetBool("Play", false);
            }

            // Runs after every event type, including ones no branch above handles, so replay
            // locking stays in step with the store whatever arrives.
            UpdateInteractivity();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Helper method to initialize functionality
        /// </summary>
        private void Initialize()
        {
            // Visibility is set before the listeners are added so the first frame after the camera
            // animation shows only the buttons for the current UI state.
            UpdateButtons();

            // Listeners are added here, not in Start, so the tools only respond once the camera
            // animation has finished. Each PPCameraAnimFinished adds them again, and a second one
            // would make every click fire twice.
            _ScreenshotButton.onClick.AddListener(OnScreenshotClicked);
            _ResetButton.onClick.AddListener(OnResetClicked);
            _SwapCameraButton.onClick.AddListener(OnSwapClicked);
            
            _ColorPickerButton.onClick.AddListener(OnColorPickerClicked);
            _PencilButton.onClick.AddListener(OnPencilClicked);
            _RubberButton.onClick.AddListener(OnRubberClicked);

            _PlayButton.onClick.AddListener(OnPlayClicked);
            _NextButton.onClick.AddListener(OnNextClicked);
            _PrevButton.onClick.AddListener(OnPreviousClicked);

            _ColorPickerImage.color = _Store.CurrentColor;
        }

        /// <summary>
        /// Helper methods to update the visibility of buttons depending on state
        /// </summary>
        private void UpdateButtons()
        {
            // Capture and camera swap are only shown in the camera feed state. The painting tools
            // and the replay controls are shown in every other state.
            _ScreenshotButton.transform.parent.gameObject.SetActive(_Store.CurrentUIState == PPUIState.CameraFeed);
            // Swap also needs the store to allow it, so it can stay hidden on devices where the
            // store sets CanShowSwap false.
            _SwapCameraButton.transform.parent.gameObject.SetActive(_Store.CurrentUIState == PPUIState.CameraFeed && _Store.CanShowSwap);
            _ResetButton.transform.parent.gameObject.SetActive(_Store.CurrentUIState != PPUIState.CameraFeed);
            _ColorPickerButton.transform.parent.gameObject.SetActive(_Store.CurrentUIState != PPUIState.CameraFeed);
            _PencilButton.transform.parent.gameObject.SetActive(_Store.CurrentUIState != PPUIState.CameraFeed);
            _RubberButton.transform.parent.gameObject.SetActive(_Store.CurrentUIState != PPUIState.CameraFeed);

            _PlayButton.transform.parent.gameObject.SetActive(_Store.CurrentUIState != PPUIState.CameraFeed);
            _NextButton.transform.parent.gameObject.SetActive(_Store.CurrentUIState != PPUIState.CameraFeed);
            _PrevButton.transform.parent.gameObject.SetActive(_Store.CurrentUIState != PPUIState.CameraFeed);
        }

        /// <summary>
        /// Helper method to update the interactivity of buttons depending on state
        /// </summary>
        private void UpdateInteractivity()
        {
            // While a replay runs, every control except close is locked. Undo, redo and play also
            // need the store to report that a step or stroke exists.
            _NextButton.interactable = _Store.CanRedoStep && !_Store.IsReplaying;
            _PrevButton.interactable = _Store.CanUndoStep && !_Store.IsReplaying;
            _PlayButton.interactable = _Store.CanPlay && !_Store.IsReplaying;
            _ScreenshotButton.interactable = !_Store.IsReplaying;
            _ColorPickerButton.interactable = !_Store.IsReplaying;
            _RubberButton.interactable = !_Store.IsReplaying;
            _PencilButton.interactable = !_Store.IsReplaying;
            _SwapCameraButton.interactable = !_Store.IsReplaying;
            _ResetButton.interactable = !_Store.IsReplaying;
        }

        /// <summary>
        /// Button callback for resetting scene. Dispatches Flux event with this data.
        /// </summary>
        private void OnResetClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FluxDispatcher<PPDispatcher>.Instance.Dispatch(new PPResetDrawing());
        }

        /// <summary>
        /// Button callback for swapping camera. Dispatches Flux event with this data.
        /// </summary>
        private void OnSwapClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FluxDispatcher<PPDispatcher>.Instance.Dispatch(new PPSwapCamera());
        }

        /// <summary>
        /// Button callback for taking photograph. Dispatches Flux event with this data.
        /// </summary>
        private void OnScreenshotClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            _CameraAnimator.SetTrigger("Snapshot");
            // Both camera buttons are hidden at once so the snapshot cannot be triggered twice
            // before the store moves on to PPPhotographyTaken.
            _ScreenshotButton.transform.parent.gameObject.SetActive(false);
            _SwapCameraButton.transform.parent.gameObject.SetActive(false);
            // Only the click is reported here. The capture itself happens in PPPhotographyRenderer
            // when PPPhotographyTaken arrives.
            FluxDispatcher<PPDispatcher>.Instance.Dispatch(new PPCameraIconClicked());
        }

        /// <summary>
        /// Button callback for selecting eraser. Dispatches Flux event with this data.
        /// </summary>
        private void OnRubberClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FluxDispatcher<PPDispatcher>.Instance.Dispatch(new PPRuberSelected());
        }

        /// <summary>
        /// Button callback for selecting pencil. Dispatches Flux event with this data.
        /// </summary>
        private void OnPencilClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FluxDispatcher<PPDispatcher>.Instance.Dispatch(new PPPencilSelected());
        }

        /// <summary>
        /// Button callback for triggering color set visibility. Dispatches Flux event with this data.
        /// </summary>
        private void OnColorPickerClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FluxDispatcher<PPDispatcher>.Instance.Dispatch(new PPShowPencilSet());
        }

        /// <summary>
        /// Button callback for drawing replay. Dispatches Flux event with this data.
        /// </summary>
        private void OnPlayClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FluxDispatcher<PPDispatcher>.Instance.Dispatch(new PPReplayDrawing());
        }

        /// <summary>
        /// Button callback for next step in replay. Dispatches Flux event with this data.
        /// </summary>
        private void OnNextClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            // The animator trigger fires on the click itself, before the store handles the step.
            _CameraAnimator.SetTrigger("HistoryFoward");
            FluxDispatcher<PPDispatcher>.Instance.Dispatch(new PPNextReplayStep());
        }

        /// <summary>
        /// Button callback for previous step in replay. Dispatches Flux event with this data.
        /// </summary>
        private void OnPreviousClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            _CameraAnimator.SetTrigger("HistoryBack");
            FluxDispatcher<PPDispatcher>.Instance.Dispatch(new PPPreviousReplayStep());
        }

        /// <summary>
        /// Close button callback for closing controls. Dispatches Flux event with this data.
        /// </summary>
        private void OnCloseClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            // The store is disposed before control goes back to the host app, and the OnDestroy
            // handlers check InstanceExists to cover this ordering.
            _Store.Dispose();
            MKExternalInterface.Instance.CloseExternalApp.Invoke();
        }

        #endregion

    }

}

/*
 * Toolbar view for the paint screen. It observes FPStore, turns button taps into dispatched
 * actions with a tap sound, and updates the colour swatch and button availability from store
 * events. Only the close button is wired in Start; the rest get listeners when FPStoreReady
 * arrives. The three containers stay hidden until the intro camera animation finishes. After every
 * event, undo, redo and play follow the store's cursor, and all editing buttons are disabled
 * during a replay.
 */
using UnityEngine;
using FluxUnity;
using UnityEngine.UI;

namespace RenleRo
{
    public class FPTopLayerRenderer : FluxBaseRenderer
    {
        [SerializeField] private Button _NewSheetButton;
        [SerializeField] private Button _ColorPickerButton;
        [SerializeField] private Button _PencilButton;
        [SerializeField] private Button _RubberButton;
        [SerializeField] private Button _PlayButton;
        [SerializeField] private Button _NextButton;
        [SerializeField] private Button _PrevButton;
        [SerializeField] private Button _CloseBtn;

        [SerializeField] private GameObject _RightContainer;
        [SerializeField] private GameObject _MiddleContainer;
        [SerializeField] private GameObject _LeftContainer;

        [SerializeField] private Image _ColorPickerImage;

        [SerializeField] private AudioSource _TapAudioSource;

        [SerializeField] private GridLayoutGroup _LeftGroup;
        [SerializeField] private GridLayoutGroup _RightGroup;
        [SerializeField] private GridLayoutGroup _MiddleGroup;

        private bool _Unregistered;
        private FPStore _Store;

        private void Start()
        {
            _Store = FPStore.Instance;
            _Store.RegisterObserver(this);
            _CloseBtn.onClick.AddListener(OnCloseClicked);

            // Wider screens get larger cells. Example: 1920×1080 is 1.78, so cells become 140×140,
            // while 4:3 is 1.33 and keeps the serialized sizes.
            if ((float)Screen.width / (float)Screen.height > 1.35f)
            {
                _LeftGroup.cellSize = _RightGroup.cellSize = _MiddleGroup.cellSize = new Vector2(140f, 140f);
            }
        }

        /// <summary>
        /// Unregisters at most once, and skips the call when the store singleton no longer exists.
        /// </summary>
        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                if (FPStore.InstanceExists == true)
                    FPStore.Instance.UnregisterObserver(this);

                _Unregistered = true;
            }
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is FPStoreReady)
            {
                Initialize();
            }
            else if (transition is FPColorPicked)
            {
                _ColorPickerImage.color = _Store.CurrentColor;
            }
            else if(transition is FPCameraAnimFinished)
            {
                _LeftContainer.gameObject.SetActive(true);
                _MiddleContainer.gameObject.SetActive(true);
                _RightContainer.gameObject.SetActive(true);
            }
            else if(transition is FPUIStateChanged)
            {
                // Any UI state change shows the colour picker button again.
                _ColorPickerButton.gameObject.SetActive(true);
            }

            // Runs after every event. Example: 3 strokes, cursor 2, not replaying gives Next off,
            // Prev on and Play on.
            _NextButton.interactable = _Store.CanRedoStep && !_Store.IsReplaying;
            _PrevButton.interactable = _Store.CanUndoStep && !_Store.IsReplaying;
            _PlayButton.interactable = _Store.CanPlay && !_Store.IsReplaying;
            _NewSheetButton.interactable = !_Store.IsReplaying;
            _PencilButton.interactable = !_Store.IsReplaying;
            _ColorPickerButton.interactable = !_Store.IsReplaying;
            _RubberButton.interactable = !_Store.IsReplaying;
        }

        /// <summary>
        /// Hides the toolbars until FPCameraAnimFinished shows them, and seeds the swatch with the
        /// store's starting colour.
        /// </summary>
        private void Initialize()
        {
            _LeftContainer.gameObject.SetActive(false);
            _MiddleContainer.gameObject.SetActive(false);
            _RightContainer.gameObject.SetActive(false);
            _CloseBtn.gameObject.SetActive(true);

            _NewSheetButton.onClick.AddListener(OnNewSheetClicked);
            _ColorPickerButton.onClick.AddListener(OnColorPickerClicked);
            _PencilButton.onClick.AddListener(OnPencilClicked);
            _RubberButton.onClick.AddListener(OnRubberClicked);
            _PlayButton.onClick.AddListener(OnPlayClicked);
            _NextButton.onClick.AddListener(OnNextClicked);
            _PrevButton.onClick.AddListener(OnPreviousClicked);

            _ColorPickerImage.color = _Store.CurrentColor;
        }

        private void OnNewSheetClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FPDispatcher.Instance.Dispatch(new FPNewSheet());
        }

        private void OnColorPickerClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FPDispatcher.Instance.Dispatch(new FPShowPencilSet());
        }

        private void OnPencilClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FPDispatcher.Instance.Dispatch(new FPPencilSelected());
        }

        private void OnRubberClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FPDispatcher.Instance.Dispatch(new FPRubberSelected());
        }

        private void OnPlayClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FPDispatcher.Instance.Dispatch(new FPReplayDrawing());
        }

        private void OnNextClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FPDispatcher.Instance.Dispatch(new FPNextReplayStep());
        }

        private void OnPreviousClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            FPDispatcher.Instance.Dispatch(new FPPreviousReplayStep());
        }
        private void OnCloseClicked()
        {
            _TapAudioSource.PlayOneShot(_TapAudioSource.clip);
            // Disposing first lets the store emit FPSavePaint, when initialized, before the host
            // closes the app.
            _Store.Dispose();

            MKExternal.MKExternalInterface.Instance.CloseExternalApp.Invoke();
        }
    }
}

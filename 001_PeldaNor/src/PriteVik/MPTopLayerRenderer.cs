/*
 * Runs the top toolbar of the painting screen: tool buttons (new sheet, rubber, bucket/brush
 * toggle, colour picker, 3D view, close) and replay controls (play, step forward, step back).
 * Start registers with the MPStore singleton and sizes the two button grids by screen aspect
 * ratio. Refresh then handles store events: it wires listeners on MPStoreReady, slides the
 * top-right buttons off-screen while a locked drawing is shown, swaps the bucket and brush
 * buttons, and hides or restores the section around the 3D view. After every event, button
 * interactability is recomputed from store flags and disabled during replay. Clicks play a tap
 * sound and dispatch MP actions; MPCloseContent removes all listeners.
 */
using System.Collections;
using DG.Tweening;
using FluxUnity;
using MKExternal;
using UnityEngine;
using UnityEngine.UI;

namespace PriteVik
{
	public class MPTopLayerRenderer : FluxBaseRenderer
	{
		[SerializeField] private Button _NewSheetButton;
		[SerializeField] private Button _RubberButton;
		[SerializeField] private Button _BucketButton;
		[SerializeField] private Button _BrushButton;
		[SerializeField] private Button _ColorPickerButton;

		[SerializeField] private Button _PlayButton;
		[SerializeField] private Button _NextButton;
		[SerializeField] private Button _PrevButton;

		[SerializeField] private Button _3DButton;

		[SerializeField] private Button _CloseBtn;
		[SerializeField] private Image _ColorPickerImage;
		[SerializeField] private RectTransform _TopRightButtonsContainer;
		[SerializeField] private AudioSource _TapAudioSource;

		[SerializeField] private Animator _CameraAnimator;
		[SerializeField] private Animator _PageAAnimator;
		[SerializeField] private Animator _PageBAnimator;
		[SerializeField] private GameObject _TopSectionRoot;
		[SerializeField] private GridLayoutGroup _LeftGroup;
		[SerializeField] private GridLayoutGroup _RightGroup;

		private bool _ShowingOnboarding = false;
		private bool _IsDrawing = false;
		private bool _ShouldShowOnboarding = false;
		/// <summary>
		/// True while the top-right container is tweened to Y 200, so the hide and restore tweens
		/// run only on a real change.
		/// </summary>
		private bool _AreDrawingButtonsHidden = false;
		/// <summary>
		/// Layout Y of the top-right container, captured in Initialize and used as the restore
		/// target.
		/// </summary>
		private float _AnchorPosY;
		private bool _Unregistered = false;

		private static readonly int s_Hidden = Animator.StringToHash("hidden");
		private static readonly int s_Locked = Animator.StringToHash("Locked");
		private static readonly int s_3DView = Animator.StringToHash("3D_View");
		private MPStore _Store;

		private MPDrawing CurrentDrawing
		{
			get { return _Store.CurrentDrawing; }
		}
		
		/// <summary>
		/// A drawing is locked when it costs stars and persistent data has no unlock under its
		/// name; a StarsCost of 0 is never locked.
		/// </summary>
		private bool IsCurrentDrawingLocked
		{
			get 
			{
				return CurrentDrawing.StarsCost > 0 && !_Store.PersistentData.IsDrawingUnlocked(CurrentDrawing.Name);
			}
		}

		private void Start()
		{
			_Store = FluxBaseMonoBehaviourStore<MPStore>.Instance;
			_Store.RegisterObserver(this);
			// For example 1920x1080 gives 1.78, which picks 140 cells with 20 spacing; 2436x1125
			// gives about 2.17, which picks 160 with 30; 4:3 gives 1.33 and keeps the grids'
			// serialized values.
			float aspect =  Screen.width * 1f / Screen.height;
			if (aspect > 1.35f && aspect <= 1.8f)
			{
				
				_RightGroup.cellSize = _LeftGroup.cellSize = new Vector2(140, 140);
				_RightGroup.spacing = _LeftGroup.spacing = new Vector2(20, 20);
			}
			else if (aspect > 1.8f)
			{
				_RightGroup.cellSize = _LeftGroup.cellSize = new Vector2(160, 160);
				_RightGroup.spacing = _LeftGroup.spacing = new Vector2(30, 30);
			}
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
			else if (transition is MPColorPicked)
			{
				_ColorPickerImage.color = _Store.CurrentColor;
			}
			else if (transition is MPDrawingLoaded)
			{
				// The two branches are exclusive, so loading several locked drawings in a row
				// starts only one hide tween.
				if (IsCurrentDrawingLocked && !_AreDrawingButtonsHidden)
				{
					_AreDrawingButtonsHidden = true;
					_TopRightButtonsContainer.DOAnchorPosY(200f, 0.5f);
				}
				else if (!IsCurrentDrawingLocked && _AreDrawingButtonsHidden)
				{
					_AreDrawingButtonsHidden = false;
					_TopRightButtonsContainer.DOAnchorPosY(_AnchorPosY, 0.5f);
				}

				_3DButton.interactable = !IsCurrentDrawingLocked;
				// The 3D button is visible only when the loaded drawing carries ModelInfo3D data.
				_3DButton.gameObject.SetActive(CurrentDrawing != null && CurrentDrawing.ModelInfo3D != null);
			}
			else if (transition is MPStartDrawing)
			{
				_IsDrawing = true;
			}
			else if (transition is MPStopDrawing)
			{
				_IsDrawing = false;
			}
			else if (transition is MPUnlockDrawing)
			{
				// Unlocking brings the hidden buttons back to their captured layout position.
				if (_AreDrawingButtonsHidden)
				{
					_AreDrawingButtonsHidden = false;
					_TopRightButtonsContainer.DOAnchorPosY(_AnchorPosY, 0.5f);
				}
			}
			else if(transition is MPUIStateChanged)
			{
				if(_Store.CurrentUIState == MPUIState.Model3D)
				{
					_TopSectionRoot.SetActive(false);
				}
				if(_Store.CurrentUIState == MPUIState.Template)
				{
					StartCoroutine(ShowButtons(3f));
				}
			}
			else if (transition is MPCloseContent)
			{
				ClearAllActions();
			}
			else if (transition is MPLoadedEmptySheet)
			{
				// An empty sheet has no 3D model and shows only the brush button, and the brush
				// tool is selected through the dispatcher.
				_3DButton.gameObject.SetActive(false);
				_BucketButton.gameObject.SetActive(false);
				_BrushButton.gameObject.SetActive(true);
				MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
				dispatcher.Dispatch(new MPSelectTool{Tool = MPTool.Brush});
			}

			// Runs after every event: step and play buttons need both the store's capability flag
			// and no replay in progress.
			_NextButton.interactable = _Store.CanRedoStep && !_Store.IsReplaying;
			_PrevButton.interactable = _Store.CanUndoStep && !_Store.IsReplaying;
			_PlayButton.interactable = _Store.CanPlay && !_Store.IsReplaying;
			_NewSheetButton.interactable = !_Store.IsReplaying;
			_RubberButton.interactable = !_Store.IsReplaying;
			_BucketButton.interactable = !_Store.IsReplaying;
			_BrushButton.interactable = !_Store.IsReplaying;
			_ColorPickerButton.interactable = !_Store.IsReplaying;
			_3DButton.interactable = !_Store.IsReplaying;
		}

		private void Initialize()
		{
			MPSettings settings = _Store.Settings;

			_NewSheetButton.gameObject.SetActive(true);
			_RubberButton.gameObject.SetActive(true);
			// Each toggle button shows the tool to switch to, so the bucket button appears when
			// the default is brush and vice versa; any other default hides both.
			_BucketButton.gameObject.SetActive(settings.DefaultPaintTool == MPTool.Brush);
			_BrushButton.gameObject.SetActive(settings.DefaultPaintTool == MPTool.Bucket);
			_ColorPickerButton.gameObject.SetActive(true);
			_3DButton.gameObject.SetActive(true);
			_CloseBtn.gameObject.SetActive(true);

			_NewSheetButton.onClick.AddListener(OnNewSheetClicked);
			_RubberButton.onClick.AddListener(OnRubberClicked);
			_BucketButton.onClick.AddListener(OnBucketClicked);
			_BrushButton.onClick.AddListener(OnBrushClicked);
			_ColorPickerButton.onClick.AddListener(OnColorPickerClicked);
			_3DButton.onClick.AddListener(On3DClicked);
			_CloseBtn.onClick.AddListener(OnCloseClicked);
			
			_PlayButton.onClick.AddListener(OnPlayClicked);
			_NextButton.onClick.AddListener(OnNextClicked);
			_PrevButton.onClick.AddListener(OnPreviousClicked);
			
			_ColorPickerImage.color = _Store.CurrentColor;
			// Read here, before any MPDrawingLoaded can slide the container, so the restore tweens
			// return to the original layout position.
			_AnchorPosY = _TopRightButtonsContainer.anchoredPosition.y;
		}

		private IEnumerator ShowButtons(float delay)
		{
			yield return new WaitForSeconds(delay);
			_TopSectionRoot.SetActive(true);
		}

		private void OnNewSheetClicked()
		{
			_TapAudioSource.PlayOneShot(_TapAudioSource.clip);
			MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
			dispatcher.Dispatch(new MPLoadNewSheet());
		}

		private void OnRubberClicked()
		{
			_TapAudioSource.PlayOneShot(_TapAudioSource.clip);
			
			if (!_Store.CanExecuteActions)
			{
				return;
			}
			MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
			dispatcher.Dispatch(new MPSelectRubber());
		}

		private void OnBucketClicked()
		{
			_TapAudioSource.PlayOneShot(_TapAudioSource.clip);
			
			if (!_Store.CanExecuteActions)
			{
				return;
			}
			MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
			dispatcher.Dispatch(new MPSelectTool{Tool = MPTool.Bucket});
			
			// Swaps the pair so the brush button now offers switching back.
			_BucketButton.gameObject.SetActive(false);
			_BrushButton.gameObject.SetActive(true);
		}

		private void OnBrushClicked()
		{
			_TapAudioSource.PlayOneShot(_TapAudioSource.clip);
			
			if (!_Store.CanExecuteActions)
			{
				return;
			}
			MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
			dispatcher.Dispatch(new MPSelectTool{Tool = MPTool.Brush});
			
			// On a free drawing the bucket button is not brought back after the brush is chosen.
			if (!_Store.CurrentDrawing.IsFreeDrawing)
			{
				_BrushButton.gameObject.SetActive(false);
				_BucketButton.gameObject.SetActive(true);
			}
		}

		private void OnColorPickerClicked()
		{
			_TapAudioSource.PlayOneShot(_TapAudioSource.clip);
			
			if (!_Store.CanExecuteActions)
			{
				return;
			}
			MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
			dispatcher.Dispatch(new MPShowPencilSet());
		}

		private void OnARClicked()
		{
			_TapAudioSource.PlayOneShot(_TapAudioSource.clip);
			
			// Passes OpenARService a callback that opens the named scene.
			MKExternalInterface.Instance.OpenARService(delegate ()
			{
				MKExternalInterface.Instance.OpenScene("MK_MagicPaintingsScene", null, false);
			});
		}

		private void On3DClicked()
		{
			_TapAudioSource.PlayOneShot(_TapAudioSource.clip);
			
			// A locked drawing gets no 3D load and no camera or page animation.
			if (MPStore.Instance.CurrentDrawing.IsLocked())
			{
				return;
			}

			MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;

			dispatcher.Dispatch(new MPLoad3DModel());
			// The same trigger hash drives the camera and both page animators into the 3D view.
			_CameraAnimator.SetTrigger(s_3DView);
			_PageAAnimator.SetTrigger(s_3DView);
			_PageBAnimator.SetTrigger(s_3DView);
		}

		private void OnPlayClicked()
		{
			_TapAudioSource.PlayOneShot(_TapAudioSource.clip);
			
			MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
			// No CanExecuteActions check here; availability comes from the interactable state set
			// at the end of Refresh.
			dispatcher.Dispatch(new MPReplayDrawing());
		}

		private void OnNextClicked()
		{
			_TapAudioSource.PlayOneShot(_TapAudioSource.clip);
			
			MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
			dispatcher.Dispatch(new MPNextReplayStep());
		}

		private void OnPreviousClicked()
		{
			_TapAudioSource.PlayOneShot(_TapAudioSource.clip);
			
			MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
			dispatcher.Dispatch(new MPPreviousReplayStep());
		}

		private void OnCloseClicked()
		{
			_TapAudioSource.PlayOneShot(_TapAudioSource.clip);
			
			MPDispatcher dispatcher = FluxDispatcher<MPDispatcher>.Instance;
			dispatcher.Dispatch(new MPCloseContent());
		}

		/// <summary>
		/// After MPCloseContent no toolbar button dispatches anything; listeners return only if
		/// Initialize runs again on another MPStoreReady.
		/// </summary>
		private void ClearAllActions()
		{
			_NewSheetButton.onClick.RemoveAllListeners();
			_RubberButton.onClick.RemoveAllListeners();
			_BucketButton.onClick.RemoveAllListeners();
			_BrushButton.onClick.RemoveAllListeners();
			_ColorPickerButton.onClick.RemoveAllListeners();
			_3DButton.onClick.RemoveAllListeners();
			_CloseBtn.onClick.RemoveAllListeners();
			_PlayButton.onClick.RemoveAllListeners();
			_NextButton.onClick.RemoveAllListeners();
			_PrevButton.onClick.RemoveAllListeners();
		}
	}
}

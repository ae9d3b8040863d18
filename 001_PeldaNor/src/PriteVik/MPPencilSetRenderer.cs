/*
 * Drives the colour-pencil box panel. Start builds one pencil per configured colour. The box opens
 * when the store enters the ColorPencilSet UI state, and closes when that state is left or a
 * colour is picked. Opening activates the container, sets the animator flag, centres the scroll
 * view and plays the box clip forward; closing clears the flag, plays the same clip backwards and
 * deactivates the container after one second. _HideRoutine tracks a pending close, so a reopen can
 * cancel it and a second close request is ignored. Arrow buttons tween the scroll position, and
 * the close button dispatches MPClosePencilSet.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PriteVik
{
	public class MPPencilSetRenderer : FluxBaseRenderer
	{
		[SerializeField] private GameObject _Container;
		[SerializeField] private MPPencil _PencilPrefab;
		[SerializeField] private List<Color> _ColorSet;
		
		[SerializeField] private RectTransform _PencilContainer;
		[SerializeField] private Animator _Animator;
		[SerializeField] private Button _NextButton;
		[SerializeField] private Button _PrevButton;
		[SerializeField] private Button _CloseButton;
		[SerializeField] private ScrollRect _ScrollRect;
		[SerializeField] private AudioClip _OpenBoxClip;

		private Tweener _CurrentMoveTween;
		private Coroutine _HideRoutine;
		private AudioSource _AudioSource;
		/// <summary>
		/// Animator parameter hash computed once and shared by Show and DoHide.
		/// </summary>
		private static readonly int s_ColorSelection = Animator.StringToHash("Color_selection");
		/// <summary>
		/// Fraction of the normalized scroll range moved per arrow tap; from 0.5, Next targets 0.75
		/// and Prev targets 0.25.
		/// </summary>
		private const float MoveFactor = 0.25f;
		private bool _Unregistered = false;
		
		private MPStore _Store;

		private void Start()
		{
			_Store = FluxBaseMonoBehaviourStore<MPStore>.Instance;
			_Store.RegisterObserver(this);

			_AudioSource = GetComponent<AudioSource>();
			if (_AudioSource == null)
			{ 

				_AudioSource = gameObject.AddComponent<AudioSource>();
			}
			_AudioSource.volume = 0.6f;

			GeneratePencils();

			_NextButton.onClick.AddListener(() => { MoveScrollerToPosition(MoveFactor); });
			_PrevButton.onClick.AddListener(() => { MoveScrollerToPosition(-MoveFactor); });
			_CloseButton.onClick.AddListener(OnCloseClicked);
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

		private void GeneratePencils()
		{
			foreach (Color color in _ColorSet)
			{
				MPPencil pencil = Instantiate(_PencilPrefab, _PencilContainer, false);
				pencil.SetColor(color);
			}
		}

		public override void Refresh(IFluxEvent transition)
		{
			if (transition is MPUIStateChanged)
			{
				if (_Store.CurrentUIState == MPUIState.ColorPencilSet)
				{
					// Reopening mid-close: the close is cancelled and the container forced off, so
					// the check below sees it inactive and Show runs a full open.
					if (_HideRoutine != null)
					{
						StopCoroutine(_HideRoutine);
						_HideRoutine = null;
						_Container.SetActive(false);
					}
					if (!_Container.activeSelf)
					{
						Show();
					}
				}
				else if (_Container.activeSelf && _HideRoutine == null)
				{
					_HideRoutine = StartCoroutine(DoHide());
				}
			}
			else if (transition is MPColorPicked)
			{
				if (_Container.activeSelf && _HideRoutine == null)
				{
					_HideRoutine = StartCoroutine(DoHide());
				}
			}
		}

		/// <summary>
		/// Completes a pending hide at once, so the handle and container are not left in their
		/// mid-close state.
		/// </summary>
		private void OnDisable()
		{
			if (_HideRoutine != null)
			{
				_HideRoutine = null;
				_Container.SetActive(false);
			}
		}

		private void Show()
		{
			if (!_Container.activeSelf)
			{
				_Container.SetActive(true);
				_Animator.SetBool(s_ColorSelection, true);
				_ScrollRect.horizontalNormalizedPosition = 0.5f;

				_AudioSource.clip = _OpenBoxClip;
				_AudioSource.timeSamples = 0;
				_AudioSource.pitch = 1.0f;
				_AudioSource.Play();
			}
		}

		private void MoveScrollerToPosition(float delta)
		{
			// Clamp01 keeps the target within the scroll range; from 0.9, Next targets 1 rather
			// than 1.15.
			float newPos = Mathf.Clamp01(_ScrollRect.horizontalNormalizedPosition + delta);
			// Kills a running scroll tween so two tweens never drive the position at once.
			if (_CurrentMoveTween != null && _CurrentMoveTween.IsActive())
			{
				_CurrentMoveTween.Kill();
			}
			_CurrentMoveTween = _ScrollRect.DOHorizontalNormalizedPos(newPos, 0.5f);
		}
		
		private IEnumerator DoHide()
		{
			_Animator.SetBool(s_ColorSelection, false);

			_AudioSource.clip = _OpenBoxClip;
			// Starting at the last sample with pitch -1 plays the open clip in reverse as the
			// closing sound.
			_AudioSource.timeSamples = _AudioSource.clip.samples - 1;
			_AudioSource.pitch = -1.0f;
			_AudioSource.Play();

			// The container stays active for one second while the reverse clip and animator
			// transition run; clearing the handle afterwards allows the next close.
			yield return new WaitForSeconds(1f);

			_Container.SetActive(false);
			_HideRoutine = null;
		}

		private void OnCloseClicked()
		{
			FluxDispatcher<MPDispatcher>.Instance.Dispatch(new MPClosePencilSet());
		}
	}
}

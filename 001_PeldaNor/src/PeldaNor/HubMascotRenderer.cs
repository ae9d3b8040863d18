/*
 * Drives the hub mascot. Each frame it pins the model near the lower left of the hub camera view
 * and advances a small state machine over idle, jumping, sleeping, waving and blinking. Idle time
 * longer than _SleepWaitTime puts it to sleep with the snoring clip, and a touch wakes it with a
 * wave. While it stays idle, it waves or blinks at random intervals. Clicks make it jump and may
 * open the Waka panel, and events from the Waka bubble and hub navigator stores switch its
 * visibility, the game-in-progress flag and whether the collider takes clicks.
 */
using FluxUnity;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using UnityEngine;

namespace PeldaNor
{
	public class HubMascotRenderer : FluxBaseRenderer
	{
		[SerializeField]
		private GameObject _Container;

		[SerializeField]
		private Animator _Animator;

		[SerializeField]
		private string _JumpTrigger;

		[SerializeField]
		private float _SleepWaitTime;

		[SerializeField]
		private AudioClipSetting _SnoringClip;
		[SerializeField]
		private AudioClipSetting _BlinkClip;

		[SerializeField]
		private BoxCollider _BoxCollider;

		[SerializeField]
		private Transform _MascotModel;

		[SerializeField]
		private AudioSource _AudioSource;

		[SerializeField]
		private Camera _HubCamera;

		private MascoteState _CurrentState;
		private DateTime _LastClick;
		private DateTime _LastInteration;
		private DateTime _LastRandAnim;
		private int _NextWaitTime;
		private bool _GameInProgress;

		/// <summary>
		/// These hashes are compared with shortNameHash on animator layer 0 to tell when the jump,
		/// blink or wave state has been left.
		/// </summary>
		private static int JUMP_STATE = Animator.StringToHash("Jump");
		private static int BLINK_STATE = Animator.StringToHash("Blink");
		private static int WAVE_STATE = Animator.StringToHash("Wave");

		/// <summary>
		/// Makes OnDestroy unregister from both stores only once.
		/// </summary>
		private bool _Unregistered;

		private Coroutine _WaveCoroutine;
		private Coroutine _BlinkCoroutine;

		void Start()
		{
			_CurrentState = MascoteState.Idle;
			_AudioSource.enabled = false;
			_LastInteration = DateTime.Now;
			_LastRandAnim = DateTime.Now;
			// The first random animation comes 5 seconds after start, and later waits are drawn
			// again each time one fires.
			_NextWaitTime = 5;

			WakaBubbleStore.Instance.RegisterObserver(this);
			HubNavigatorStore.Instance.RegisterObserver(this);

			if (HubNavigatorStore.IntroAlreadySeen)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}

		void OnDestroy()
		{
			if (!_Unregistered)
			{
				_Unregistered = true;
				if (WakaBubbleStore.InstanceExists)
				{
					WakaBubbleStore.Instance.UnregisterObserver(this);
				}
				if (HubNavigatorStore.InstanceExists)
				{
					HubNavigatorStore.Instance.UnregisterObserver(this);
				}
			}
		}

		void Update()
		{
			// Viewport point (0.15, 0.085) at 10 units in front of the camera is recomputed every
			// frame, so the mascot follows any camera movement.
			var cameraDepth = _HubCamera.ViewportToWorldPoint(new Vector3(0.15f, 0.085f, 10));
			_MascotModel.transform.position = cameraDepth;

			if (_CurrentState == MascoteState.Jumping)
			{
				var currentState = _Animator.GetCurrentAnimatorStateInfo(0);
				// Jumping ends, and the mascot counts as idle again, once layer 0 is no longer in
				// the state hashed from "Jump".
				if (currentState.shortNameHash != JUMP_STATE)
				{
					_CurrentState = MascoteState.Idle;
				}
			}
			else if (_CurrentState == MascoteState.Sleeping)
			{
				// A touch or a held left button wakes the mascot unless a SleepLock instance
				// exists and is locked; no SleepLock instance counts as unlocked.
				if ((Input.touchCount > 0 || Input.GetMouseButton(0)) && (AssetSingleton<SleepLock>.Instance == null || !AssetSingleton<SleepLock>.Instance.IsLocked))
				{
					TriggerAwake();
					DoWave();
					_LastRandAnim = DateTime.Now;
					// The integer Range excludes its maximum, so the next random animation comes
					// after 2 to 9 seconds.
					_NextWaitTime = UnityEngine.Random.Range(2, 10);
				}
			}
			else if (_CurrentState == MascoteState.Idle)
			{
				if (Input.touchCount > 0 || Input.GetMouseButton(0))
				{
					// Any touch while idle restarts the countdown to sleep.
					_LastInteration = DateTime.Now;
				}

				// The sleep check wins over random animations; with _SleepWaitTime 30, 31 seconds
				// without input means Sleep() and no blink.
				if (DateTime.Now - _LastInteration > TimeSpan.FromSeconds(_SleepWaitTime))
				{
					Sleep();
				}
				else
				{
					if (DateTime.Now - _LastRandAnim > TimeSpan.FromSeconds(_NextWaitTime))
					{
						// Gives 6 to 14 seconds until the next random animation.
						_NextWaitTime = UnityEngine.Random.Range(6, 15);
						_LastRandAnim = DateTime.Now;

						// Range(0, 10) yields 0 to 9, so the values 0, 1 and 2 give a 3 in 10
						// chance of a wave and otherwise a blink.
						if (UnityEngine.Random.Range(0, 10) < 3)
						{
							DoWave();
						}
						else
						{
							DoBlink();
						}
					}
				}
			}
		}

		public void OnMascotClicked()
		{
			// Clicks within 5 seconds of the last accepted one are dropped; _LastClick starts at
			// DateTime.MinValue, so the first click always passes.
			if ((DateTime.Now - _LastClick) < TimeSpan.FromSeconds(5))
			{
				return;
			}
			_LastClick = DateTime.Now;

			// The jump happens before the intro and game checks, so the mascot still reacts when
			// the panel may not open; Jump itself ignores non-idle states.
			Jump();

			// No Waka panel before the camera intro has been seen or while a Waka game runs.
			if(!HubNavigatorStore.IntroAlreadySeen || _GameInProgress)
			{
				return;
			}

			//only go to waka if in planet hub
			if(AppNavigationStore.Instance.ActiveContent != null && AppNavigationStore.Instance.ActiveContent.ContentType == ContentType.Hub 
			    && FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CanWakaGameBePlayedByCurrentChild)
			{
				FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel() { NewState = HubScreenState.Waka });
			}
		}

		[ShowInInspector]
		public void Hide()
		{
			_Container.gameObject.SetActive(false);
			_BoxCollider.enabled = false;
		}

		[ShowInInspector]
		public void Show()
		{
			_Container.gameObject.SetActive(true);
			_BoxCollider.enabled = true;
		}

		[ShowInInspector]
		void Jump()
		{
			if (_CurrentState != MascoteState.Idle)
			{
				return;
			}
			_CurrentState = MascoteState.Jumping;
			_Animator.SetTrigger(_JumpTrigger);
		}

		private void TriggerAwake()
		{
			StopAudio();
			_CurrentState = MascoteState.Idle;
			_LastInteration = DateTime.Now;
			// Clears the same "Sleep" animator bool that Sleep() sets.
			_Animator.SetBool("Sleep", false);
		}

		[ShowInInspector]
		void DoWave()
		{
			// Stopping a running wave resets the state to Idle first, otherwise the new Wave()
			// would see Waving and exit at once.
			if (_WaveCoroutine != null)
			{
				StopCoroutine(_WaveCoroutine);
				_WaveCoroutine = null;
				_CurrentState = MascoteState.Idle;
			}

			_WaveCoroutine = StartCoroutine(Wave());
		}

		IEnumerator Wave()
		{
			if (_CurrentState == MascoteState.Waving)
			{
				_WaveCoroutine = null;
				yield break;
			}

			_CurrentState = MascoteState.Waving;
			_Animator.SetTrigger("Wave");
			// Waits frame by frame while layer 0 stays in the Wave state, then returns to Idle and
			// clears the handle.
			while (_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash == WAVE_STATE)
			{
				yield return null;
			}

			// StopAudio also disables the source, which would cut off a snore left over from
			// sleeping.
			StopAudio();
			_CurrentState = MascoteState.Idle;
			_WaveCoroutine = null;
		}

		[ShowInInspector]
		void Sleep()
		{
			if (_CurrentState != MascoteState.Idle)
			{
				return;
			}
			_CurrentState = MascoteState.Sleeping;
			PlayAudio(_SnoringClip);
			_Animator.SetBool("Sleep", true);
		}

		[ShowInInspector]
		void DoBlink()
		{
			if (_BlinkCoroutine != null)
			{
				StopCoroutine(_BlinkCoroutine);
				_BlinkCoroutine = null;
				_CurrentState = MascoteState.Idle;
			}
			_BlinkCoroutine = StartCoroutine(Blink());
		}

		IEnumerator Blink()
		{
			if (_CurrentState == MascoteState.Blinking)
			{
				_BlinkCoroutine = null;
				yield break;
			}
			_CurrentState = MascoteState.Blinking;
			_Animator.SetTrigger("Blink");

			PlayAudio(_BlinkClip);

			while (_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash == BLINK_STATE)
			{
				yield return null;
			}
			// After the blink animation, it also yields on the audio source's
			// WaitWhileLoadingOrPlaying before silencing it, so the blink state lasts at least as
			// long as that wait.
			yield return _AudioSource.WaitWhileLoadingOrPlaying();
			StopAudio();
			_CurrentState = MascoteState.Idle;
			_BlinkCoroutine = null;
		}

		private void PlayAudio(AudioClipSetting clip)
		{
			// A null setting plays nothing, but the caller's state change still happens.
			if (clip != null)
			{
				_AudioSource.enabled = true;
				_AudioSource.clip = clip.Clip;
				_AudioSource.volume = clip.Volume;
				_AudioSource.pitch = clip.Pitch;
				_AudioSource.loop = clip.Loop;
				_AudioSource.Play();
			}
		}

		private void StopAudio()
		{
			// Stopping, disabling and clearing the clip returns the source to the disabled state
			// that Start set up.
			_AudioSource.Stop();
			_AudioSource.enabled = false;
			_AudioSource.clip = null;
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if (refreshEvent is MKHubCameraIntroFinished)
			{
				Show();
			}
			else if (refreshEvent is MKWakaBubbleStarEarned)
			{
				if (_CurrentState == MascoteState.Idle)
				{
					Jump();
				}
			}
			else if (refreshEvent is MKWakaBubbleGameStartEvent)
			{
				_GameInProgress = true;
			}
			else if (refreshEvent is MKWakaBubbleGameEndEvent)
			{
				_GameInProgress = false;
			}
			else if (refreshEvent is MkHubNavigateToIslandContainer)
			{
				// Inside an island container, the mascot stays visible only when that container is
				// a thematic channel.
				if (((MkHubNavigateToIslandContainer)refreshEvent).Container.IsThematiChannel)
				{
					Show();
				}
				else
				{
					Hide();
				}
			}
			else if (refreshEvent is MkHubCloseIslandContainer)
			{
				// Closing containers back to the first navigation level brings the mascot back.
				if (HubNavigatorStore.Instance.CurrentNavLevel == HubNavigationLevel.First)
				{
					Show();
				}
			}

			// This runs for every event after the branches above, so clicks are accepted only
			// while the active content is the hub, whatever Show() just enabled.
			if(AppNavigationStore.Instance.ActiveContent != null)
			{
				_BoxCollider.enabled = (AppNavigationStore.Instance.ActiveContent.ContentType == ContentType.Hub);
			}

		}
	}
}

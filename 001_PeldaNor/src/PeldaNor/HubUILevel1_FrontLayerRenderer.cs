/*
 * Drives the hub's level-1 front panels from HubNavigatorStore panel state events and from
 * UserManagerStore avatar list events. Each state event sets the input block panel. The panel for
 * that state is then opened or closed only when the state differs from the last one acted on.
 * _PrevState records that last state so CloseOpenPanel knows which panel to take down. Avatar list
 * progress, when the edit screen is current, drives a screen lock and shows the edit panel once
 * loading succeeds. ToggleScreenlock first waits for the ScreenlockHelper asset instance to exist.
 */
using System.Collections;
using FluxUnity;
using JetBrains.Annotations;
using ProcessState = Flux.ProcessState;
using UnityEngine;

namespace PeldaNor
{
	public class HubUILevel1_FrontLayerRenderer : FluxBaseRenderer
	{
		[SerializeField] private GameObject _BlockPanel;

		[SerializeField] private HubUIAvatarEditPanel _AvatarEditPanel;

		[SerializeField] private HubUIAvatarPickerPanel _AvatarPickerPanel;
		
		[SerializeField] private PeldaNor.NewContent.HubUINewContentScrollerRenderer _NewContentScroller;
		private bool                _Unregistered;
		/// <summary>
		/// Last state that passed the change check in Refresh, starting as None; CloseOpenPanel
		/// reads it to choose which panel to close.
		/// </summary>
		private HubScreenState      _PrevState;
		private HubScreenState      _CurState;

		#region Unity

		private void Start()
		{
			FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.RegisterObserver(this);
			FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.RegisterObserver(this);

			_BlockPanel.SetActive(false);
			_AvatarEditPanel.gameObject.SetActive(false);

			_PrevState = HubScreenState.None;
		}

		private void OnDestroy()
		{
			// Runs the observer removal once; each store is skipped if its instance no longer
			// exists.
			if(!_Unregistered)
			{
				if(FluxBaseMonoBehaviourStore<HubNavigatorStore>.InstanceExists)
				{
					FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.UnregisterObserver(this);
				}

				if(FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
				{
					FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.UnregisterObserver(this);
				}

				_Unregistered = true;
			}
		}

		#endregion Unity

		#region IFluxStoreObserver

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if(refreshEvent is MKHubPanelStateChanged)
			{
				_CurState = FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.CurrentHubScreenState;

				// The block panel is set on every panel state event, even a repeat of the same
				// state, while the switch below runs only on a change.
				bool blocking = _CurState == HubScreenState.AvatarEdit ||
				                _CurState == HubScreenState.AvatarPicker ||
				                _CurState == HubScreenState.Download ||
				                _CurState == HubScreenState.NewContent;

				_BlockPanel.SetActive(blocking);

				if(_PrevState == _CurState)
				{
					return;
				}

				// Download blocks input but has no case here, so it opens nothing, and a later
				// None or Waka closes nothing for it.
				switch (_CurState)
				{
					case HubScreenState.AvatarEdit:
						OpenAvatarEditPanel();
						break;
					case HubScreenState.AvatarPicker:
						// The picker opens only when the current user has more than one child;
						// with one child nothing opens, yet the block panel stays on and
						// _PrevState still becomes AvatarPicker.
						if(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Children.Count > 1)
							OpenAvatarPickerPanel();
						break;
					case HubScreenState.NewContent:
						_NewContentScroller.Show(FluxBaseMonoBehaviourStore<CatalogStore>.Instance.NewContent);
						break;
					// None and Waka close whatever panel _PrevState names, so this has to run
					// before _PrevState is overwritten below.
					case HubScreenState.None:
					case HubScreenState.Waka:
						CloseOpenPanel();
						break;
				}

				_PrevState = _CurState;
			}
			else if(refreshEvent is MKUserAvatarListStateChanged)
			{
				// Avatar list events are ignored unless the edit screen is current; Success here
				// completes the wait that OpenAvatarEditPanel starts when AvatarList is still
				// null.
				if(_CurState != HubScreenState.AvatarEdit)
				{
					return;
				}
				switch (((MKUserAvatarListStateChanged) refreshEvent).State)
				{
					case ProcessState.Loading:
						StartCoroutine(ToggleScreenlock(true));
						break;
					case ProcessState.Success:
						StartCoroutine(ToggleScreenlock(false));
						_AvatarEditPanel.gameObject.SetActive(true);
						_AvatarEditPanel.Show();
						break;
					// On failure the lock is lifted and input is unblocked, though the hub state
					// stays AvatarEdit.
					case ProcessState.Failed:
						StartCoroutine(ToggleScreenlock(false));
						if(!_AvatarEditPanel.gameObject.activeSelf)
						{
							_AvatarEditPanel.Close();
							_AvatarEditPanel.gameObject.SetActive(true);
						}
						_BlockPanel.SetActive(false);
						break;
				}
			}
		}

		private void OpenAvatarPickerPanel()
		{
			if(!_AvatarPickerPanel.gameObject.activeSelf)
			{
				_AvatarPickerPanel.gameObject.SetActive(true);
			}
			_AvatarPickerPanel.Show();
		}

		private void CloseOpenPanel()
		{
			switch (_PrevState)
			{
				case HubScreenState.AvatarEdit:
					StartCoroutine(ToggleScreenlock(false));
					_AvatarEditPanel.Close();
					_AvatarEditPanel.gameObject.SetActive(true);
					break;
				case HubScreenState.AvatarPicker:
					_AvatarPickerPanel.Hide();
					_AvatarPickerPanel.gameObject.SetActive(false);
					break;
				case HubScreenState.NewContent:
					_NewContentScroller.Hide();
					break;
			}
		}

		private void OpenAvatarEditPanel()
		{
			if(!_AvatarEditPanel.gameObject.activeSelf)
			{
				_AvatarEditPanel.gameObject.SetActive(true);
			}
			// With no AvatarList yet, only the lock is shown; the panel is shown later by Refresh
			// on a Success avatar list event.
			if(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.AvatarList == null)
			{
				StartCoroutine(ToggleScreenlock(true));
			}
			else
			{
				StartCoroutine(ToggleScreenlock(false));
				_AvatarEditPanel.gameObject.SetActive(true);
				_AvatarEditPanel.Show();
			}
		}

		/// <summary>
		/// Waiting for the ScreenlockHelper instance first lets this be called before the asset
		/// exists; turning on parents the lock to the main camera with local position (0, 0, 6),
		/// six units along the camera's forward axis, since SetParent with false keeps local
		/// values.
		/// </summary>
		private IEnumerator ToggleScreenlock(bool isOn)
		{
			yield return this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance()).coroutine;
			if (isOn)
			{
				AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.SetParent(Camera.main.transform, false);
				AssetSingleton<ScreenlockHelper>.Instance.gameObject.transform.localPosition = new Vector3(0f,0f,6f);
			}
			AssetSingleton<ScreenlockHelper>.Instance.Toggle(isOn);
			yield return true;
		}

		#endregion IRenderer
	}
}

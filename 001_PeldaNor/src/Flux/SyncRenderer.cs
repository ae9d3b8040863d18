/*
 * Drives the sync phase of the user store. It observes UserManagerStore and holds a screen lock
 * while the render state is Synch. When a sync fails, it shows a message whose retry dispatches
 * USR_SYNC_DATA again and whose other choice goes back. Back, also bound to Escape, releases the
 * lock and dispatches OPEN_CATALOG, but does nothing while a message box is open.
 */
using UnityEngine;
using System.Collections;

using PeldaNor;

namespace Flux
{
	public class SyncRenderer : FluxBaseRenderer {

		UserManagerStore m_UMStore;

		bool m_Uregistered = false;

		bool _IStarted = false;

		private void Start()
		{
			m_UMStore = UserManagerStore.Instance;
			m_UMStore.RegisterObserver(this);
		}
		private void Update()
		{
			if(Input.GetKeyDown(KeyCode.Escape) && m_UMStore.RenderState == UserManagerRenderState.Synch)
			{
				ProcessBackButton();
			}
		}
		public override void Refresh(IFluxEvent refreshEvent)
		{
			if (m_UMStore.RenderState != UserManagerRenderState.Synch)
			{
				if (_IStarted)
				{
					// The coroutine's first check runs before StartCoroutine returns, so it still
					// sees _IStarted as true.
					StartCoroutine(ToggleScreenlock(false));
					_IStarted = false;
				}

				return;
			}


			StartCoroutine(ToggleScreenlock(true));
			_IStarted = true;
			if(m_UMStore.SyncResult == SyncResult.Failed)
			{

				MessageBox.Instance.ShowMessageAsync(
					string.Empty, 
					MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE") + ", " + 
					MKLanguageManager.Instance.GetTextValue("ALERT_VIEW_BUTTON_RETRY"), 
					true, 
					Retry, 
					ProcessBackButton
				);
			}

		}

		void Retry(object obj)
		{
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SYNC_DATA, null));
		}

		private void OnDestroy()
		{
			// The flag keeps UnregisterObserver from running more than once.
			if(!m_Uregistered)
			{
				m_Uregistered = true;
				UserManagerStore.Instance.UnregisterObserver(this);
			}
			
			
		}

		public void ProcessBackButton()
		{
			if (MessageBox.Instance.Active)
			{
				return;
			}

			StartCoroutine(ToggleScreenlock(false));
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));
		}

		private IEnumerator ToggleScreenlock(bool isON)
		{

			// When unlocking with no helper present and no lock taken, it skips waiting for the
			// helper.
			if (isON == false && ScreenlockHelper.Instance == null && !_IStarted)
			{
				yield return false;
				yield break;
			}

			var result = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());
			yield return result.coroutine;

			ScreenlockHelper.Instance.Toggle(isON);
			yield return true;
		}

	}
}

/*
 * Shows or hides the About screen placeholder as the user-manager store changes, and sends the app
 * back to the catalog on Escape or back. Refresh runs each time the observed store emits, so the
 * placeholder follows the store's render state.
 */
namespace Flux
{
	using UnityEngine;
	using PeldaNor;

	public class AboutRenderer : FluxBaseRenderer
	{
		public GameObject Placeholder;
		
		private UserManagerStore m_UMStore;
		private bool m_Uregistered;
		
		private void Start()
		{
			m_UMStore = UserManagerStore.Instance;
			m_UMStore.RegisterObserver(this);
		}
		
		private void Update()
		{
			if(Input.GetKeyDown(KeyCode.Escape) && m_UMStore.RenderState == UserManagerRenderState.About)
			{
				ProcessBackButton();
			}
		}
		
		public override void Refresh(IFluxEvent refreshEvent)
		{
			if(m_UMStore.RenderState != UserManagerRenderState.About)
			{
				Placeholder.SetActive(false);
				return;
			}
			
			// Guests never see the About screen; they are sent to the catalog and the placeholder
			// is left as it was.
			if(UserManagerStore.Instance.CurrentUser != null && UserManagerStore.Instance.CurrentUser.IsGuest)
			{
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG));
				return;
			}
			Placeholder.SetActive(true);
		}

		private void OnDestroy()
		{
			if(!m_Uregistered)
			{
				m_Uregistered = true;
				UserManagerStore.Instance.UnregisterObserver(this);
			}
		}
		
		public void ProcessBackButton()
		{
			if(MessageBox.Instance.Active) return;
			
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG));
		}
	}
}

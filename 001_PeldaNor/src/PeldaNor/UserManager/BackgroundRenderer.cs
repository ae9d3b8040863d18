/*
 * Observes the user manager store and shows the settings background once the state reaches HasUser
 * or a later state, and the guest background otherwise.
 */
using UnityEngine;
using FluxUnity;

namespace PeldaNor.UserManager
{
	public class BackgroundRenderer : FluxBaseRenderer
	{
		#region Fields
		public GameObject SettingsBackground;
		public GameObject GuestBackground;
		UserManagerStore m_UMStore;

		bool m_Uregistered;

		#endregion Fields

		#region MonoBehaviors
		void Start()
		{
			m_UMStore = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
			m_UMStore.RegisterObserver(this);
		}
		#endregion MonoBehaviors

		#region FluxBaseRenderer
		public override void Refresh(IFluxEvent refreshEvent)
		{
			// Relies on the order of the state enum's values.
			if (m_UMStore.RenderState >= UserManagerState.HasUser)
			{
				GuestBackground.SetActive(false);
				SettingsBackground.SetActive(true);
			}
			else
			{
				SettingsBackground.SetActive(false);
				GuestBackground.SetActive(true);
			}



		}

		#endregion FluxBaseRenderer


		void OnDestroy()
		{
			//Guard against gameobjects returned to pool
			if (!m_Uregistered)
			{
				// The flag makes unregistering happen only once, and only while the store still
				// exists.
				m_Uregistered = true;
				if (FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
					FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.UnregisterObserver(this);
			}
		}
	}
}

/*
 * Shows the list of child avatars while UserManagerStore is in the AvatarList render state,
 * filling AvatarScroller on each Refresh. A delete-mode flag, mirrored into the scroller, blocks
 * opening the avatar editor. The back button closes the external content once.
 */
using FluxUnity;
using UserManagerRenderState = Flux.UserManagerRenderState;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class AvatarListRenderer : FluxBaseRenderer
	{
		public GameObject Placeholder;
		public AvatarScroller AvatarScroller;

		/// <summary>
		/// True while delete mode is on; Refresh resets it when the screen is left.
		/// </summary>
		public bool IsDelMode { get; private set; }

		UserManagerStore m_UMStore;
		bool m_Uregistered;
        /// <summary>
        /// Set by the first accepted back press, so repeated presses do not close the content
        /// again.
        /// </summary>
        private bool _Exiting;

		private void Start()
		{
			m_UMStore = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
			m_UMStore.RegisterObserver (this);
		}

		private void Update()
		{
			if (Input.GetKeyDown (KeyCode.Escape))
			{
				if (m_UMStore.RenderState == UserManagerRenderState.AvatarList)
					ProcessBackButton ();
			}
		}

		public override void Refresh (IFluxEvent refreshEvent)
		{
			if (m_UMStore.RenderState != UserManagerRenderState.AvatarList)
			{
				IsDelMode = false;
				Placeholder.SetActive (false);
				return;
			}

			// Guests only log an error and keep the current visibility.
			if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser != null && FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest) {
				Debug.LogError ("State is invalid for GUEST.");
				return;
			}

			AvatarScroller.UpdateData (this);
			Placeholder.SetActive (true);
		}

		/// <summary>
		/// The avatar editor opens only outside delete mode.
		/// </summary>
		public void AddChild()
		{
			if (!IsDelMode)
				FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MK_USR_VIEW_AVATAREDITOR());
		}

		public void ToggleDeleteMode()
		{
			IsDelMode = !IsDelMode;
			AvatarScroller.SetMode(IsDelMode);
		}


		void OnDestroy()
		{
			if (!m_Uregistered)
			{
				m_Uregistered = true;
				if (FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
					FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.UnregisterObserver (this);
			}
		}

		public void ProcessBackButton()
		{
			if (_Exiting)
				return;
			
			if (UnitySingleton<MessageBox>.Instance.Active)
				return;
			
			_Exiting = true;

			ContentManager.CloseExternalContent();
		}
	}
}

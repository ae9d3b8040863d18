/*
 * Shows the about screen's placeholder only while the user-manager store is in its About state,
 * observing that store from Start until OnDestroy. Refresh hides the placeholder in other states,
 * and for a guest user it dispatches MKOpenHub instead of showing it. Pressing Escape in the About
 * state closes external content unless a MessageBox is open.
 */
using UnityEngine;
using UnityEngine.UI;
using FluxUnity;
using UserManagerRenderState = Flux.UserManagerRenderState;

namespace PeldaNor
{
    public class AboutRenderer : FluxBaseRenderer
    {

		public GameObject Placeholder;

		UserManagerStore UMStore	= null;
		/// <summary>
		/// Set on the first OnDestroy so the observer is unregistered at most once.
		/// </summary>
		bool Uregistered			= false;

		void Start()
        {
			UMStore = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
			UMStore.RegisterObserver( this );
        }

		void Update()
		{
			if ( ( Input.GetKeyDown( KeyCode.Escape ) && UMStore.RenderState == UserManagerRenderState.About ) )
			{
                ProcessBackButton();
            }
        }

		public override void Refresh( IFluxEvent refreshEvent )
		{
			if ( UMStore.RenderState != UserManagerRenderState.About )
			{
				Placeholder.SetActive( false );
				return;
			}

            if (UserManagerStore.Instance.CurrentUser != null && UserManagerStore.Instance.CurrentUser.IsGuest)
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenHub());
            }
            else
            {
                Placeholder.SetActive(true);
            }
		}
        
		void  OnDestroy()
		{
			if ( !Uregistered )
			{
				Uregistered = true;
				if ( FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists )
				{
					FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.UnregisterObserver( this );
				}
			}
		}

        public void ProcessBackButton()
        {
            // A visible MessageBox swallows the back action.
            if (UnitySingleton<MessageBox>.Instance.Active)
            {
                return;
            }

            ContentManager.CloseExternalContent();
        }
    }
}

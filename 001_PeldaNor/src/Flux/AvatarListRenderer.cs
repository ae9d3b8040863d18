using UnityEngine;
using PeldaNor;

/// <summary>
/// This class should always be on so to know state and be ready for state changes.
/// Ie, if we get a user change, this render wont react until it knows it has been activated.
/// only activate at action complete events.
/// </summary>
namespace Flux
{
    /// <summary>
    /// Avatar list screen; it shows only in the AvatarList state and can switch to a delete mode.
    /// </summary>
    public class AvatarListRenderer : FluxBaseRenderer 
    {
        public GameObject Placeholder;
        public AvatarScroller AvatarScroller;
        
        private UserManagerStore m_UMStore;
        private bool m_Uregistered = false;
        public bool IsDelMode
        {
            get; private set;
        }

        void Start() 
        {
            m_UMStore = UserManagerStore.Instance;
            m_UMStore.RegisterObserver(this);
        }
        
        void Update()
        {
            if(Input.GetKeyDown (KeyCode.Escape) && m_UMStore.RenderState == UserManagerRenderState.AvatarList)
            {
                ProcessBackButton();
            }
        }
        
        #region FluxRenderer
        /// <summary>
        /// Set up list from store and render based upon that list's render state 
        /// </summary>
        /// <param name="evt">Evt.</param>
        public override void Refresh( IFluxEvent refreshEvent ) 
        {
            // Leaving the list always resets delete mode, so coming back starts in normal mode.
            if(m_UMStore.RenderState != UserManagerRenderState.AvatarList)
            {
                //ensure delete mode is set off
                IsDelMode = false;
                this.Placeholder.SetActive( false );
                return;
            }
            
            //if this menu was derived from guest area, Force user to login!!!!!!!
            if(UserManagerStore.Instance.CurrentUser != null
               && UserManagerStore.Instance.CurrentUser.IsGuest)
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG));
                return;
            }

            this.AvatarScroller.UpdateData(this);
            this.Placeholder.SetActive( true );
        }
        #endregion
        #region Buttons
        public void AddChild()
        {
            // Adding is blocked while in delete mode.
            if(!IsDelMode)
            {
                FluxDispatcher.Instance.Dispatch( new FluxAction( FluxActionType.USR_VIEW_AVATAREDITOR ) );
            }
        }
        
        public void ToggleDeleteMode()
        {
            IsDelMode = !IsDelMode;
            // Keeps the scroller in step with the flag.
            AvatarScroller.SetMode( IsDelMode );
        }
        
        // Clean up
        void OnDestroy() 
        {
            if(!m_Uregistered)
            {
                m_Uregistered = true;
                UserManagerStore.Instance.UnregisterObserver(this);
            }
        }
        
        public void ProcessBackButton()
        {
            if(Singleton<MessageBox>.Instance.Active)
                return;
            
            FluxDispatcher.Instance.Dispatch( new FluxAction( FluxActionType.OPEN_CATALOG ) );
            
        }
        #endregion
    }
}

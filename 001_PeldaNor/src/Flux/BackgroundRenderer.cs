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
    /// Picks the settings or guest background from the render state.
    /// </summary>
    public class BackgroundRenderer : FluxBaseRenderer 
    {
        public GameObject SettingsBackground;
        public GameObject GuestBackground;

        private UserManagerStore m_UMStore;
        private bool m_Uregistered = false;

        void Start() 
        {
            m_UMStore = UserManagerStore.Instance;
            m_UMStore.RegisterObserver(this);
        }
        
        #region FluxRenderer
        public override void Refresh( IFluxEvent refreshEvent ) 
        {
            // Relies on the enum order: every state from AdultLock up gets the settings
            // background, every state below it the guest one.
            if(m_UMStore.RenderState >= UserManagerRenderState.AdultLock)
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
        #endregion
        // Clean up
        void OnDestroy() 
        {
            if(!m_Uregistered)
            {
                m_Uregistered = true;
                UserManagerStore.Instance.UnregisterObserver(this);
            }
        }
    }
}

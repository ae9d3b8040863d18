/*
 * Backs the mode-selection screen: its buttons and the Escape key send dispatcher events that
 * switch menus. It registers with the configuration store only so it can unregister on destroy,
 * and Refresh ignores every event.
 */
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class ModeSelectionRenderer : FluxBaseRenderer
    {
        public GameObject Root;
        
        private FlyAngryConfigurationStore _Store;
        private bool _Uregistered;

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance;
            _Store.RegisterObserver(this);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            
        }

        public void OpenCampaign()
        {
            // The campaign button and the start menu's mode button send the same event.
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new ShowCampaingMenu());
        }
        
        public void OpenEndless()
        {
            
        }

        private void Update()
        {
            // Escape, which is also the Android back key in Unity, does the same as the back
            // button and returns to the bird collection.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ProcessBackButton();
            }
        }
        
        public void ProcessBackButton()
        {
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new ShowBirdCollection());
        }
        
        private void OnDestroy()
        {
            // Guarded so OnDestroy unregisters at most once, even if Start never ran.
            if (!_Uregistered)
            {
                _Uregistered = true;

                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }
    }
}

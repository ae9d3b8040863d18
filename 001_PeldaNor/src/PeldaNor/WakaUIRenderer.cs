/*
 * Shows the onboarding panel when the scene starts. StartGame hides the panel and dispatches
 * MKWakaBubbleStart. The renderer registers with WakaBubbleStore, but Refresh ignores every event,
 * so EndGameRoot is only ever hidden here.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    public class WakaUIRenderer : FluxBaseRenderer
    {
        public GameObject OnBoardingRoot;
        public GameObject EndGameRoot;

        private WakaBubbleStore m_Store;
        private bool m_Uregistered;

        private void Start()
        {
            m_Store = FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance;
            // The store is cached so OnDestroy can unregister without looking it up again.
            m_Store.RegisterObserver(this);

            OnBoardingRoot.SetActive(true);
            EndGameRoot.SetActive(false);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            
        }


        public void StartGame()
        {
            OnBoardingRoot.SetActive(false);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKWakaBubbleStart());
        }

        private void OnDestroy()
        {
            if (!m_Uregistered)
            {
                // The flag is set before unregistering, so a second OnDestroy does nothing.
                m_Uregistered = true;
                if (m_Store != null)
                {
                    m_Store.UnregisterObserver(this);
                }
            }
        }
    }
}

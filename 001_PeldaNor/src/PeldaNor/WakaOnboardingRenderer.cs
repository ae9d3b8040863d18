/*
 * Displays the onboarding panel and starts the game from it. StartGame hides the panel and
 * dispatches MKWakaBubbleStart. Start registers this renderer with the shared bubble store, and
 * OnDestroy unregisters it.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    public class WakaOnboardingRenderer : FluxBaseRenderer
    {
        public GameObject Root;

        private WakaBubbleStore m_Store;
        private bool m_Uregistered;

        private void Start()
        {
            m_Store = FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance;
            m_Store.RegisterObserver(this);
        }

        public void ShowOnBoarding()
        {
            Root.SetActive(true);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
        }
        
        /// <summary>
        /// Hides the panel before the start event goes out.
        /// </summary>
        public void StartGame()
        {
            Root.SetActive(false);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKWakaBubbleStart());
        }

        private void OnDestroy()
        {
            // Unregisters at most once, and only if Start found a store.
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                if (m_Store != null) m_Store.UnregisterObserver(this);
            }
        }
    }
}

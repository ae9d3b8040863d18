/*
 * Shows or hides the Arkanoid onboarding hint by observing two stores. Start registers with both
 * the onboarding store and the Arkanoid store, so Refresh receives events from each, and OnDestroy
 * unregisters from both at most once. A paddle drag dispatches the onboarding start action when
 * the Arkanoid onboarding is not yet completed and the Arkanoid store allows onboarding. An
 * onboarding state change hides the shared onboarding control once that onboarding is marked
 * completed.
 */
using DG.Tweening;
using FluxUnity;
using StoryPlayer.Arkanoid;
using UnityEngine;

namespace StoryPlayer.OnBoarding
{
    public class ArkanoidOnBoarding : FluxBaseRenderer
    {
        #region Vars

        private OnBoardingStore m_OnBoardingStore;
        private ArkanoidStore m_ArkanoidStore;
        /// <summary>
        /// Set the first time OnDestroy runs, so the two unregister calls happen at most once.
        /// </summary>
        private bool m_Uregistered;
        
        #endregion

        #region API

        /// <summary>
        /// Called By Unity when Instantiated
        /// </summary>
        private void Start ()
        {
            m_OnBoardingStore = OnBoardingStore.Instance;
            m_ArkanoidStore = ArkanoidStore.Instance;
            
            m_OnBoardingStore.RegisterObserver (this);
            m_ArkanoidStore.RegisterObserver (this);
        }

        /// <summary>
        /// Clears the observer
        /// </summary>
        private void OnDestroy ()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                m_OnBoardingStore.UnregisterObserver (this);
                m_ArkanoidStore.UnregisterObserver (this);
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is ArkanoidPaddleDrag)
            {
                if (!m_OnBoardingStore.ArkanoidOnBoardCompleted && m_ArkanoidStore.ShowOnBoarding)
                {
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch (new ONBOARDING_ARKANOID_START ());
                }               
            }else if (refreshEvent is OnBordingStateChanged)
            {
                // Only the completed state hides the control; a change that leaves it incomplete
                // leaves the control as it is.
                if(m_OnBoardingStore.ArkanoidOnBoardCompleted)
                    OnBoardingControl.Instance.Hide();
            }
        }
        #endregion
    }
}

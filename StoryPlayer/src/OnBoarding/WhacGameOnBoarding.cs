/*
 * Drives the whac game onboarding. The first score change dispatches ONBOARDING_WHAC_WHACKED while
 * that step is pending and the game wants onboarding. The store then emits OnBordingStateChanged,
 * which comes back here and hides the hint overlay if it is showing.
 */
using FluxUnity;
using StoryPlayer.WhacGame;
using UnityEngine;

namespace StoryPlayer.OnBoarding
{
	[DefaultExecutionOrder(-300)]
	public class WhacGameOnBoarding : FluxBaseRenderer
	{
		private OnBoardingStore m_OnBoardingStore;
		private WhacGameStore m_GameStore;

		private bool m_Unregistered;

		private void Start()
		{
			m_OnBoardingStore = OnBoardingStore.Instance;
			m_GameStore = WhacGameStore.Instance;

			m_OnBoardingStore.RegisterObserver(this);
			m_GameStore.RegisterObserver(this);
		}

		private void OnDestroy()
		{
			if (!m_Unregistered)
			{
				m_Unregistered = true;
				m_OnBoardingStore.UnregisterObserver(this);
				m_GameStore.UnregisterObserver(this);
			}
		}

        public override void Refresh(IFluxEvent refreshEvent)
		{
			if (refreshEvent is OnBordingStateChanged)
			{
                // All three conditions must hold before Hide is called.
                if (m_OnBoardingStore.WhacOnboardingCompleted && OnBoardingControl.Instance.Showing && m_GameStore.ShowOnBoarding)
					OnBoardingControl.Instance.Hide();
			}
			else if (refreshEvent is WhacScoreChanged)
            {
                // Once the step is complete, later score changes dispatch nothing.
                if (!m_OnBoardingStore.WhacOnboardingCompleted && m_GameStore.ShowOnBoarding)
                {
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(new ONBOARDING_WHAC_WHACKED());
                    return;
                }
            }
		}
	}
}

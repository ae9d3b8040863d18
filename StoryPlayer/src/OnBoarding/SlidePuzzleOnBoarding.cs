/*
 * Drives the slide puzzle onboarding. The first switched piece dispatches ONBOARDING_SLIDE_PIECE
 * while that step is pending and the puzzle wants onboarding. The store's resulting
 * OnBordingStateChanged then hides the hint overlay if it is up. Both stores are observed from
 * Start until OnDestroy.
 */
using FluxUnity;
using StoryPlayer.SlidePuzzle;
using UnityEngine;

namespace StoryPlayer.OnBoarding
{
	[DefaultExecutionOrder(-300)]
	public class SlidePuzzleOnBoarding : FluxBaseRenderer
	{
		private OnBoardingStore m_OnBoardingStore;
		private SlidePuzzleStore m_SlidePuzzleStore;

		private bool m_Uregistered;

		private void Start()
		{
			m_OnBoardingStore = OnBoardingStore.Instance;
			m_SlidePuzzleStore = SlidePuzzleStore.Instance;

			m_OnBoardingStore.RegisterObserver(this);
			m_SlidePuzzleStore.RegisterObserver(this);
		}

		private void OnDestroy()
		{
			if (!m_Uregistered)
			{
				m_Uregistered = true;
				m_OnBoardingStore.UnregisterObserver(this);
				m_SlidePuzzleStore.UnregisterObserver(this);
			}
		}

        public override void Refresh(IFluxEvent refreshEvent)
		{
			if (refreshEvent is OnBordingStateChanged)
			{
                // Checking Showing avoids calling Hide when no hint is displayed.
                if (m_OnBoardingStore.SlidePuzzleOnBoardCompleted && OnBoardingControl.Instance.Showing && m_SlidePuzzleStore.ShowOnBoarding)
					OnBoardingControl.Instance.Hide();
			}
			else if (refreshEvent is SlidePuzzlePieceSwitched)
            {
                // Once the store marks the step complete, later switches skip this branch.
                if (!m_OnBoardingStore.SlidePuzzleOnBoardCompleted && m_SlidePuzzleStore.ShowOnBoarding)
                {
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(new ONBOARDING_SLIDE_PIECE());
                    return;
                }
            }
		}
	}
}

/*
 * Drives the jigsaw onboarding by observing the onboarding and jigsaw puzzle stores. The first
 * placed piece dispatches ONBOARDING_JIGSAW_PIECE while that step is pending and the puzzle wants
 * onboarding. The store answers with OnBordingStateChanged, which comes back here and hides the
 * hint overlay if it is showing.
 */
using FluxUnity;
using StoryPlayer.JigsawPuzzle;
using UnityEngine;

namespace StoryPlayer.OnBoarding
{
	[DefaultExecutionOrder(-300)]
	public class JigsawPuzzleOnBoarding : FluxBaseRenderer
	{
		private OnBoardingStore m_OnBoardingStore;
		private JigsawPuzzleStore m_JigsawPuzzleStore;

		private bool m_Uregistered;

		private void Start()
		{
			m_OnBoardingStore = OnBoardingStore.Instance;
			m_JigsawPuzzleStore = JigsawPuzzleStore.Instance;

			m_OnBoardingStore.RegisterObserver(this);
			m_JigsawPuzzleStore.RegisterObserver(this);
		}

		private void OnDestroy()
		{
			if (!m_Uregistered)
			{
				m_Uregistered = true;
				m_OnBoardingStore.UnregisterObserver(this);
				m_JigsawPuzzleStore.UnregisterObserver(this);
			}
		}

        public override void Refresh(IFluxEvent refreshEvent)
		{
			if (refreshEvent is OnBordingStateChanged)
			{
                // All three conditions must hold; checking Showing avoids calling Hide when no
                // hint is displayed.
                if (m_OnBoardingStore.JigsawPuzzleOnBoardCompleted && OnBoardingControl.Instance.Showing && m_JigsawPuzzleStore.ShowOnBoarding)
					OnBoardingControl.Instance.Hide();
			}
			else if (refreshEvent is JigsawPuzzlePiecePlaced)
            {
                // After the store marks the step complete, later placements skip this branch and
                // dispatch nothing.
                if (!m_OnBoardingStore.JigsawPuzzleOnBoardCompleted && m_JigsawPuzzleStore.ShowOnBoarding)
                {
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(new ONBOARDING_JIGSAW_PIECE());
                    return;
                }
            }
		}
	}
}

/*
 * Walks the memory game through two onboarding steps, one per card choice, while it observes the
 * onboarding and memory game stores.
 */
using FluxUnity;
using StoryPlayer.MemoryGame;
using UnityEngine;

namespace StoryPlayer.OnBoarding
{
	public class MemoryGameOnBoarding : FluxBaseRenderer
	{
		private OnBoardingStore m_OnBoardingStore;
		private MemGameStore m_MemoryGame;

		private bool m_Uregistered;

		private void Start()
		{
			m_OnBoardingStore = OnBoardingStore.Instance;
			m_MemoryGame = MemGameStore.Instance;

			m_OnBoardingStore.RegisterObserver(this);
			m_MemoryGame.RegisterObserver(this);
		}

		private void OnDestroy()
		{
			if (!m_Uregistered)
			{
				m_Uregistered = true;
				m_OnBoardingStore.UnregisterObserver(this);
				m_MemoryGame.UnregisterObserver(this);
			}
		}

        public override void Refresh(IFluxEvent refreshEvent) 
		{
			// The first chosen card completes step one. The next chosen card completes step two,
			// because by then the first flag is set. Any later choice matches neither branch.
			if (refreshEvent is MemChooseCard)
			{
				if (!m_OnBoardingStore.MemoryFirstOnBoardCompleted && m_MemoryGame.ShowOnBoarding)
				{
					FluxDispatcher<SPDispatcher>.Instance.Dispatch(new ONBOARDING_MEMORY_SEL_FIRST());	
				}
				else if (!m_OnBoardingStore.MemorySecondOnBoardCompleted && m_MemoryGame.ShowOnBoarding)
				{
					FluxDispatcher<SPDispatcher>.Instance.Dispatch(new ONBOARDING_MEMORY_SEL_SECOND());
				}
			}
			else if(refreshEvent is OnBordingStateChanged)
			{
				// The overlay is hidden only after the second step, so it stays visible between
				// the two card choices.
				if (m_OnBoardingStore.MemorySecondOnBoardCompleted && OnBoardingControl.Instance.Showing && m_MemoryGame.ShowOnBoarding)
					OnBoardingControl.Instance.Hide();
			}
		}
	}
}

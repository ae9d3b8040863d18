/*
 * Observes the onboarding and drawing activity stores from Start until it is destroyed, with a
 * flag so it unregisters only once.
 */
using FluxUnity;
using StoryPlayer.DrawingActivity;
using UnityEngine;

namespace StoryPlayer.OnBoarding
{
	[DefaultExecutionOrder(-300)]
	public class DrawingActivityOnBoarding : FluxBaseRenderer
	{
		private OnBoardingStore m_OnBoardingStore;
		private DAStore m_DAStore;

		private bool m_Uregistered;

		private void Start()
		{
			m_OnBoardingStore = OnBoardingStore.Instance;
			m_DAStore = DAStore.Instance;

			m_OnBoardingStore.RegisterObserver(this);
			m_DAStore.RegisterObserver(this);
		}

		private void OnDestroy()
		{
			if (!m_Uregistered)
			{
				m_Uregistered = true;
				m_OnBoardingStore.UnregisterObserver(this);
				m_DAStore.UnregisterObserver(this);
			}
		}

		/// <summary>
		/// The body is empty: events from either store arrive here and are dropped.
		/// </summary>
		public override void Refresh(IFluxEvent refreshEvent)
		{
		}
	}
}

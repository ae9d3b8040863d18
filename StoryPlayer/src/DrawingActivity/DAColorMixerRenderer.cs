/*
 * Shows the two colors held in DAStore's mixer on two images, and on a click dispatches
 * DA_COLOR_MIX so the store blends them. It observes the store from Start until destruction, and
 * Refresh repaints both halves on every emitted change.
 */
using FluxUnity;
using StoryPlayer;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace StoryPlayer.DrawingActivity
{
	[DefaultExecutionOrder( -300 )]
	public class DAColorMixerRenderer : FluxBaseRenderer, IPointerClickHandler
	{
		public Image LeftPart;
		public Image RightPart;

		private DAStore			m_Store;
		private bool			m_Unregistered;

		private void Start ()
		{
			m_Store = FluxBaseMonoBehaviourStore<DAStore>.Instance;
			m_Store.RegisterObserver (this);
		}

		private void OnDestroy ()
		{
			// Unregisters at most once; m_Store is null if Start never ran.
			if (!m_Unregistered) 
			{
				m_Unregistered = true;

				if (m_Store != null)
					m_Store.UnregisterObserver (this);
			}
		}

		public override void Refresh (IFluxEvent refreshEvent)
		{
			LeftPart.color  = m_Store.ColorMixerLeftColor;
			RightPart.color = m_Store.ColorMixerRightColor;
		}

		public void OnPointerClick (PointerEventData eventData)
		{
			FluxDispatcher<SPDispatcher>.Instance.Dispatch (new DA_COLOR_MIX());
		}
	}
}

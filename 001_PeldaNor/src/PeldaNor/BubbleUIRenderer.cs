/*
 * Shows the store's remaining bubble count in a UI text and unregisters from the store once when
 * destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using FluxUnity;

namespace PeldaNor
{
	public class BubbleUIRenderer : FluxBaseRenderer
	{
		public GameObject Root;
		public Text BubblesLeft;

		private BubblezorStore m_Store;
		private bool m_Uregistered;
		
		private ColoredBubble m_CurrentBubble;

		void Start () 
		{
			m_Store = FluxBaseMonoBehaviourStore<BubblezorStore>.Instance;
			m_Store.RegisterObserver(this);
		}

		private RaycastHit2D hitInfo;

		public override void Refresh(IFluxEvent refreshEvent) 
		{
			// The event is never inspected, so every store notification rewrites the label.
			BubblesLeft.text = "Bubbles: "+m_Store.AvailableBubbles;
		}
		
		void OnDestroy() 
		{
			if (!m_Uregistered)
			{
				m_Uregistered = true;
			
				if (m_Store != null)
				{
					m_Store.UnregisterObserver(this);
				}
			}
		}
	}
}

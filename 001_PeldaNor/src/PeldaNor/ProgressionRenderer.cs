/*
 * Shows level progress as an image fill. Each pan event sets the fill to its end segment divided
 * by the maximum segment count. The maximum comes from the store's initial length, or from the
 * first pan event when that length is not positive. Levels shorter than 13 segments unregister and
 * switch off the whole renderer.
 */
using UnityEngine;
using UnityEngine.UI;
using FluxUnity;

namespace PeldaNor
{
	public class ProgressionRenderer : FluxBaseRenderer
	{
		public Image ProgressImage;
		public Image SurpriseGoal;
		public GameObject Root;
		
		private BubblezorStore m_Store;
		private bool m_Uregistered;

		private int m_MaxSegment;
		
		void Start () 
		{
			m_Store = FluxBaseMonoBehaviourStore<BubblezorStore>.Instance;
			m_Store.RegisterObserver(this);
			
			ProgressImage.fillAmount = 1;

			Root.SetActive(false);

			m_MaxSegment = m_Store.InitialSegmentLength;
			
			if (m_MaxSegment > 0)
			{
				ValidateSegmentLength();
			}

			ImageHelper.LoadSpriteIntoImage(SurpriseGoal, m_Store.SurpriseItem.imageDetail, null);
		}

		public override void Refresh(IFluxEvent refreshEvent) 
		{
			if (refreshEvent != null && refreshEvent is BubblePanEvent)
			{
				BubblePanEvent pe = refreshEvent as BubblePanEvent;

				// A zero or negative initial length means it is unknown, so the first pan event's
				// end segment is used as the maximum.
				if (m_MaxSegment <= 0)
				{
					m_MaxSegment = pe.SegmentEnd;

					ValidateSegmentLength();
				}

				// For example, end segment 20 of a 40-segment maximum fills half the bar.
				ProgressImage.fillAmount = pe.SegmentEnd/(float) m_MaxSegment;
			}
		}

		void ValidateSegmentLength()
		{
			if (m_MaxSegment < 13)
			{
				// Marks itself as unregistered so OnDestroy does not unregister a second time.
				m_Uregistered = true;

				if (m_Store != null)
				{
					m_Store.UnregisterObserver(this);
				}

				gameObject.SetActive(false);
			}
			else
			{
				Root.SetActive(true);
			}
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

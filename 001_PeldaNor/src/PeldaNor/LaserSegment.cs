/*
 * Lays out a straight dotted line of pooled LaserPoint objects from start to end, spaced
 * LaserPoint.Size apart, with colors fading from colorStart toward colorEnd. The list grows or
 * shrinks on each call to fit the new length.
 */
using UnityEngine;
using System.Collections.Generic;
using FluxUnity;

namespace PeldaNor
{
	public class LaserSegment : MonoBehaviour 
	{
		public Recycler LRecycler;
		
		public LaserPoint LPPrefab;
		
		List<LaserPoint> m_Segment;
		
		public void UpdateSegment(Vector3 start, Vector3 end, Color colorStart, Color colorEnd)
		{
			if(m_Segment == null)
			{
				m_Segment = new List<LaserPoint>();
			}
			
			float distance = Vector3.Distance(start, end);
			
			Vector3 direction = (end - start).normalized * LaserPoint.Size;
			
			// Rounds to the nearest count: a 1.0-unit line gives 1/0.35 + 0.5 ≈ 3.36, so 3 points.
			int numParticles = (int) (distance / LaserPoint.Size + 0.5f);
			
			int diff = m_Segment.Count - numParticles;
			
			// Surplus points are taken from the front of the list, moved far away, and handed back
			// to the recycler.
			if (diff > 0 && m_Segment.Count > 0)
			{
				Vector3 deadPosition = new Vector3(-99999, -99999, -99999);

				for (int i = 0; i < diff; i++)
				{
					m_Segment[i].transform.position = deadPosition;

					LRecycler.Recycle(m_Segment[i]); 
				}
				
				m_Segment.RemoveRange(0, diff);
			}
			
			for (int i = 0; i < numParticles; i++)
			{
				if (m_Segment.Count - 1 < i)
				{
					m_Segment.Add(LRecycler.Create(LPPrefab) as LaserPoint);
				}
				
				Color color = Color.Lerp(colorStart, colorEnd, i/(float)numParticles);

				LaserPoint li = m_Segment[i];

				Vector3 pos = direction * i + start;

				li.Init(transform, color, pos);
			}
			
			gameObject.SetActive(true);
		}
	}
}

/*
 * Draws a bent aiming laser with two LineRenderers. UpdateLaser takes two or three points: the
 * first line runs from point 0 slightly past point 1, and the second from slightly before point 1
 * to point 2. Texture tiling is set from each line's length so the pattern keeps its size. Update
 * scrolls both textures every frame, offsetting the second by the first's tiling so the pattern
 * carries on across the bend. In multicolor mode a coroutine blends both lines through the store's
 * color list.
 */
using UnityEngine;
using System.Collections;
using FluxUnity;
using System.Collections.Generic;

namespace PeldaNor
{
	public class LaserHandler : MonoBehaviour 
	{
	    public LineRenderer SegmentOne;
	    public LineRenderer SegmentTwo;

		/// <summary>
		/// Distance each line extends past the corner, so the two lines overlap instead of leaving
		/// a gap.
		/// </summary>
		private float joinFactor = 0.2f;
		/// <summary>
		/// Multiplied by line length to get horizontal tiling, e.g. a 2-unit line gets a scale of
		/// -5.
		/// </summary>
		private float scaler = -2.5f;
		 
		public float ScrollSpeed;
		private BubblezorStore m_Store; 
		
		bool m_MultiColor;
		Color m_LastColor;
		int m_Index;
		Coroutine m_Coroutine;

	    void Start()
		{
			m_Store = FluxUnity.FluxBaseMonoBehaviourStore<BubblezorStore>.Instance;

			Vector2 offset = SegmentOne.material.mainTextureOffset;
			offset.x -= 100;
			SegmentOne.material.mainTextureOffset = offset;

			SegmentTwo.material.mainTextureOffset = offset;
		}
		
		void Update () 
		{
			Vector2 offset = SegmentOne.material.mainTextureOffset;
			offset.x -= ScrollSpeed*Time.deltaTime;
			SegmentOne.material.mainTextureOffset = offset;

			offset.x += SegmentOne.material.mainTextureScale.x;
			SegmentTwo.material.mainTextureOffset = offset;
	   	}
		
		IEnumerator Coiso()
		{
			float timer = 0;
			
			while (m_MultiColor) {
				// Adds 0.1 per 0.25 s wait, so the target color moves to the next list entry every
				// 10 steps, about 2.5 seconds.
				timer+=0.1f;
				
				if (timer>=1) {
					timer = 0;
					m_Index++;
				}
				// Each step moves only 10% toward the target color, giving a slow fade. The modulo
				// wraps the index around the list.
				m_LastColor = Color.Lerp(m_LastColor, m_Store.ColorList[m_Index % m_Store.ColorList.Count], 0.1f);
				SegmentOne.startColor = SegmentOne.endColor = m_LastColor;
				SegmentTwo.startColor = SegmentTwo.endColor = m_LastColor;

				yield return new WaitForSeconds(0.25f);
			}
		}
		
		 public void UpdateLaser(bool active, Vector3[] vertices, Color color, bool multiColor)
		{
			// While multicolor continues, the current blended color replaces the passed one.
			// Otherwise the index and coroutine handle are reset, so the cycle starts again from
			// the first list color.
			if (multiColor && m_MultiColor) {
				color = m_LastColor;
			} else {
				m_Coroutine = null;
				m_Index = 0;
			}
			
			m_MultiColor = multiColor;
			
			// Fewer than two points hides both lines, even when active is true.
			if (vertices == null || vertices.Length < 2) {
	            SegmentOne.enabled = false;
	            SegmentTwo.enabled = false;
				
	            return;
	        }
			
			SegmentOne.enabled = active;
			
			// Exactly two points shows only the first line.
			if (vertices.Length > 2) {
				SegmentTwo.enabled = active;
			} else {
				SegmentTwo.enabled = false;
			}
			
			if (active) {
		        Vector3 direction = vertices[1] - vertices[0];
				Vector3 dir = direction.normalized;
		        Vector3 jointPosition = vertices[1] + dir*joinFactor;
				
	            SegmentOne.startColor = SegmentOne.endColor = color;
	            SegmentOne.SetPosition(0, vertices[0]);
	            SegmentOne.SetPosition(1, jointPosition);

		        float distance = Vector3.Distance(vertices[0] , jointPosition);
	            Vector2 scale = SegmentOne.material.mainTextureScale;
		        scale.x = distance * scaler;
	        	SegmentOne.material.mainTextureScale = scale;
			   
		        if (vertices.Length > 2)
			  	{
			        direction = vertices[2] - vertices[1];
					dir = direction.normalized;
			        jointPosition = vertices[1] + dir*-joinFactor;

		            SegmentTwo.startColor = SegmentTwo.endColor = color;
		            SegmentTwo.SetPosition(0, jointPosition);
		            SegmentTwo.SetPosition(1, vertices[2]);

			        distance = Vector3.Distance(jointPosition , vertices[2]);
		            scale = SegmentTwo.material.mainTextureScale;
			        scale.x = distance * scaler;
		        	SegmentTwo.material.mainTextureScale = scale;
			    }
			}
			
			if (multiColor && m_Coroutine == null) {
				m_Coroutine = StartCoroutine(Coiso());
			}
	   }
	}
}

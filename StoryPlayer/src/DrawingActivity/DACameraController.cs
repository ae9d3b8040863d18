/*
 * Pinch-zooms an orthographic camera while enabled and restores the camera's original position and
 * size when disabled. Update does nothing until EnableController has stored a camera, and
 * DisableController relies on that stored camera.
 */
using UnityEngine;

namespace StoryPlayer.DrawingActivity
{
	public class DACameraController : MonoBehaviour
	{
		private Vector3 m_CameraOrigPos;
		private float m_CameraOrigSize;
		private Camera m_Camera;

		private bool m_Enabled;

		private float m_ZoomSpeed = 10;

		private Vector3 m_DragPos;

		public bool Moving
		{
			get { return Input.touchCount >= 2; }
		}

		/// <summary>
		/// Normalizes pinch distances across screen densities. At 200 dpi the factor is 1; at 800
		/// dpi it is sqrt(200)/sqrt(800) = 0.5, so the same pixel pinch counts twice as much. An
		/// unknown dpi of 0 leaves the factor at 1.
		/// </summary>
		private static float ZoomScalingFactor
		{
			get
			{
				float scalingFactor = 1;
				if (Screen.dpi > 0)
				{
					scalingFactor = Mathf.Sqrt (200) / Mathf.Sqrt (Screen.dpi);
				}
				return scalingFactor;
			}
		}

		public void EnableController(Camera cam)
		{
			m_Camera = cam;
			m_CameraOrigPos = cam.transform.position;
			m_CameraOrigSize = cam.orthographicSize;
			m_Enabled = true;
		}

		public void DisableController()
		{
			m_Camera.transform.position = m_CameraOrigPos;
			m_Camera.orthographicSize = m_CameraOrigSize;
			m_Enabled = false;
		}

		private void Update()
		{
			if (!m_Enabled) 
				return;
			
			ProcessZoom ();			
		}

		private void ProcessZoom()
		{
			if (Input.touchCount < 2) 
				return;
			
			Touch tO = Input.GetTouch(0);
			Touch tT = Input.GetTouch(1);
			Vector3 s1 = tO.position - tO.deltaPosition;
			Vector3 s2 = tT.position - tT.deltaPosition;
			float m1 = (s1 - s2).magnitude;
			float m2 = (tO.position - tT.position).magnitude;
			// d is the change in finger spacing in pixels. It is positive when the fingers moved
			// closer, which grows orthographicSize and zooms out.
			float d = m1 - m2;

			// For example, d = 50 at 200 dpi gives zoom 0.5. The clamp to ±1 limits the change to
			// m_ZoomSpeed units per second.
			float zoom = Mathf.Clamp (d / (100f * ZoomScalingFactor), -1f, 1f);
			m_Camera.orthographicSize +=  zoom * Time.deltaTime * m_ZoomSpeed;
			m_Camera.orthographicSize = Mathf.Clamp (m_Camera.orthographicSize, 2f, 5f);
		}
	}
}

using Lean.Touch;
using UnityEngine;

namespace PeldaNor
{
	[RequireComponent(typeof(Camera))]
	[DefaultExecutionOrder(-200)]
	public class SurpriseryWorldCamera : MonoBehaviour
	{
		/// <summary>
		/// Gives 0 at MinimumZoomFOV and 1 at MaximumZoomFOV, clamped. For example, with limits 30
		/// and 60, a field of view of 45 gives 0.5.
		/// </summary>
		public float ZoomLevel =>
			Mathf.InverseLerp(MinimumZoomFOV, MaximumZoomFOV, currentCamera.fieldOfView);
		
		public float MaximumZoomFOV;
		public float MinimumZoomFOV;
		
		public LeanZoomCameraSmooth ZoomBehaviour;
		
		private Camera currentCamera;

		/// <summary>
		/// The early execution order sets the zoom limits on the Lean component before other
		/// scripts use it.
		/// </summary>
		private void Awake()
		{
			currentCamera = GetComponent<Camera>();

			ZoomBehaviour.Maximum = MaximumZoomFOV;
			ZoomBehaviour.Minimum = MinimumZoomFOV;
		}

		/// <summary>
		/// The applyDelay flag is not used. The camera jumps straight to the closest zoom and moves
		/// to the item's X and Y.
		/// </summary>
		public void FocusOnSurpriseItemRenderer(SurpriseryWorldIslandItemRenderer itemRenderer, bool applyDelay)
		{
			currentCamera.fieldOfView = MinimumZoomFOV;
			
			transform.SetXY(itemRenderer.transform.position);
		}
	}
}

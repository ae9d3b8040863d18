/*
 * Moves a tracked object's rendering root between the image target and the AR camera. On detection
 * the root is parented under the image target. On loss it is either hidden or, after a half-second
 * grace period, placed in front of the camera. A tracking flag shared by the event handlers and
 * the coroutine decides whether that delayed placement still applies.
 */
using UnityEngine;
using System.Collections;

public class SymerexObjectAlwaysVisible : SymerexTrackingEvent
{
	public bool m_PersistObjectIfMarkerLost = true;

	private SymerexDrawingObject m_owner;
	private bool m_objectIsBeingTracked;
	private Vector3 m_meshInitialRotation;
	private Transform m_renderingRootTransform;

	#region SymerexTrackingEvents

	public override void TargetStarted ( SymerexDrawingObject owner )
	{
		m_owner = owner;
		m_renderingRootTransform = owner.RenderingRoot.transform;
		// Read from this component's transform, not the root, and reused for both placements.
		m_meshInitialRotation = transform.localRotation.eulerAngles;
	}

	public override void TargetDetected ()
	{
		placeModelOnImageTarget();
		m_objectIsBeingTracked = true;
	}

	public override void TargetLost ()
	{
		if ( m_PersistObjectIfMarkerLost ) {
			//Delay it, since image detection might work on the same frame we lose at another
			StartCoroutine( placeModelOnCamera() );
		} else {
			m_renderingRootTransform.gameObject.SetActive( false );
		}

		m_objectIsBeingTracked = false;
	}

	#endregion

	private IEnumerator placeModelOnCamera ()
	{
		if ( m_owner.WasInstantiated ) {
			Debug.LogWarning( "placeModel OnCamera()", gameObject );

			//Located under arcamera
			Transform cameraTransform = m_owner.m_regionCaptureObject2.m_vuforiaARCamera.transform;
			m_renderingRootTransform.SetParent( cameraTransform, false );
			// Moves the root 99 units away while the coroutine waits.
			m_renderingRootTransform.localPosition = -cameraTransform.forward * 99;
			yield return new WaitForSeconds( 0.5f );
			// If TargetDetected runs during the wait, it sets the flag and the image-target
			// placement stays.
			if ( this.m_objectIsBeingTracked == false ) {
				m_renderingRootTransform.localPosition = new Vector3( 0, -0.4f, 2f );
				m_renderingRootTransform.localEulerAngles = m_meshInitialRotation + Vector3.up * 180;
			}
		}
	}

	private void placeModelOnImageTarget ()
	{
		//Located under imagetarget
		if ( m_owner.RenderingRoot.activeSelf ) {
			Debug.LogWarning( "placeModel OnImageTarget()", gameObject );
			m_renderingRootTransform.SetParent( m_owner.m_imageTarget.transform, false );
			m_renderingRootTransform.localPosition = Vector3.zero;
			m_renderingRootTransform.localEulerAngles = m_meshInitialRotation;
		}
	}
}

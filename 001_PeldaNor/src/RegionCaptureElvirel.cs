using UnityEngine;
using Vuforia;

/// <summary>
/// Renders the region of the tracked image target through its child camera into that camera's
/// target texture. It knows the target it follows and whether the target is inside the AR
/// camera's view.
/// </summary>
public class RegionCaptureElvirel : MonoBehaviour
{
    // The AR camera that sees the printed page
    public Camera m_vuforiaARCamera;

    // The image target being captured, or null when none is tracked
    TrackableBehaviour m_trackedTarget;

    public TrackableBehaviour TrackedTarget
    {
        get { return m_trackedTarget; }
    }

    /// <summary>
    /// True when a target is set, active, and its position projects in front of the AR camera and
    /// inside its viewport.
    /// </summary>
    public bool TrackedTargetIsInsideScreen
    {
        get
        {
            if (m_trackedTarget == null || !m_trackedTarget.gameObject.activeInHierarchy || m_vuforiaARCamera == null)
                return false;

            Vector3 viewport = m_vuforiaARCamera.WorldToViewportPoint(m_trackedTarget.transform.position);
            return viewport.z > 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
        }
    }

    public void SetTrackingImageTarget(TrackableBehaviour target)
    {
        m_trackedTarget = target;
    }
}

using UnityEngine;

/// <summary>
/// Turns this transform's forward axis back towards down whenever it drifts more than
/// m_maxVariationDegrees.
/// </summary>
public class BlobShadowAlwaysFacingObject : MonoBehaviour
{
    // Transform wherein it is placed, must be this other's parent
    public Transform m_referenceObject;
    // Maximum tolerance in degrees so no correction is made
    [Range(0.0f, 5.0f)]
    public float m_maxVariationDegrees = 5.0f;

    /// <summary>
    /// Runs after Update, so the parent's movement this frame is already applied.
    /// </summary>
    void LateUpdate()
    {
        // If there's no reference object, a downwards direction shall be used instead
        Vector3 downwardsDirection = (m_referenceObject != null ? -m_referenceObject.up : Vector3.down);
        Vector3 shadowObjectForward = (base.transform.rotation * Vector3.forward);

        // Monitor angle and keep looking towards down direction
        float shadowAngleWithDown = Vector3.Angle(shadowObjectForward, downwardsDirection);
        if (shadowAngleWithDown > m_maxVariationDegrees)
        {
            // Adjust slerping if it takes less than a hardcoded ANGLE
            float adjustedMaxDegreesDelta = shadowAngleWithDown - m_maxVariationDegrees + 0.1f;
            base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, Quaternion.LookRotation(downwardsDirection), adjustedMaxDegreesDelta);
        }
    }

    // Debug purposes
    static void drawOrientationLine(Vector3 worldPosition, Vector3 worldDirectionVector)
    {
        Debug.DrawLine(worldPosition, worldPosition + worldDirectionVector * 5.0f, Color.green);
    }
}

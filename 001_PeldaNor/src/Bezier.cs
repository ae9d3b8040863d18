using UnityEngine;

/// <summary>
/// Quadratic Bezier in the painters' argument order (start, control, end); the point comes from
/// Curve.
/// </summary>
public static class Bezier
{
    public static Vector3 GetPoint(Vector3 p0, Vector3 controlPoint, Vector3 p2, float t)
    {
        return Curve.CalculateBezier(p0, p2, controlPoint, t);
    }

    /// <summary>
    /// The tangent at t; not normalized.
    /// </summary>
    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 controlPoint, Vector3 p2, float t)
    {
        return 2f * (1f - t) * (controlPoint - p0) + 2f * t * (p2 - controlPoint);
    }
}

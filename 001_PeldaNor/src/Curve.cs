/*
 * Evaluates points on cubic and quadratic Bezier curves and the tangent of the cubic one. Both end
 * points come first, then the control points; t = 0 gives p0 and t = 1 gives p1.
 */
using UnityEngine;

public static class Curve
{
    public static Vector3 CalculateBezier(Vector3 p0, Vector3 p1, Vector3 cp0, Vector3 cp1, float t)
    {
        float x = 1 - t;
        return x * x * x * p0 + 3f * x * x * t * cp0 + 3f * x * t * t * cp1 + t * t * t * p1;
    }

    public static Vector3 CalculateBezier(Vector3 p0, Vector3 p1, Vector3 cp0, float t)
    {
        float x = 1 - t;
        return x * x * p0 + 2f * x * t * cp0 + t * t * p1;
    }

    public static Vector3 CalculateBezierDerivative(Vector3 p0, Vector3 p1, Vector3 cp0, Vector3 cp1, float t)
    {
        float x = 1 - t;
        // The tangent is not normalized; at t = 0 it reduces to 3(cp0 - p0).
        return 3f * x * x * (cp0 - p0) + 6f * x * t * (cp1 - cp0) + 3f * t * t * (p1 - cp1);
    }
}

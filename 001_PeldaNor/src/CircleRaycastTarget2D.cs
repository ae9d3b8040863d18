/*
 * Tests whether a ray crosses a disc lying in the object's forward-facing plane, and draws that
 * disc as a green gizmo.
 */
using UnityEngine;

public class CircleRaycastTarget2D : MonoBehaviour
{
    public Vector2 Offset;
    public float Radius = 1;

    public bool IntersectRay(Ray ray, out float distance)
    {
        Plane plane = new Plane(transform.forward, transform.position);
        if(plane.Raycast(ray, out distance))
        {
            // Offset shifts the centre along world X and Y. The distance test is strict, so a
            // point exactly at Radius misses.
            if(Vector3.Distance(ray.GetPoint(distance), transform.position + new Vector3(Offset.x, Offset.y, 0)) < Radius)
            {
                return true;
            }
        }
        return false;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position + new Vector3(Offset.x, Offset.y, 0), Radius);
    }
}

/*
 * Tests whether a ray hits a rectangle on the object's forward-facing plane, and draws its outline
 * as a green gizmo.
 */
using UnityEngine;

public class RectangleRaycastTarget2D : MonoBehaviour
{
    public Vector2 Offset;
    public Vector2 Size = Vector2.one;

    public bool IntersectRay(Ray ray, out float distance)
    {
        Plane plane = new Plane(transform.forward, transform.position);
        if(plane.Raycast(ray, out distance))
        {
            var p = ray.GetPoint(distance);
            var v = transform.position + new Vector3(Offset.x, Offset.y, 0);
            // The bounds use world X and Y only, so rotation is ignored. Edges are exclusive: Size
            // 2 centred at 0 accepts x only in (-1, 1).
            if(p.x > v.x - Size.x / 2 && p.x < v.x + Size.x / 2 && p.y > v.y - Size.y / 2 && p.y < v.y + Size.y / 2)
            {
                return true;
            }
            return false;
        }

        return false;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(transform.position + new Vector3(Offset.x, Offset.y, 0), Size);
    }
}

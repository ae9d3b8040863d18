/*
 * Each frame, and on each gizmo draw, rebuilds one box around every MeshRenderer in this object's
 * hierarchy, and logs an error when it overlaps the box last computed by Obj2. Obj2's box may be a
 * frame old, depending on script order.
 */
using FlyAngry;
using UnityEngine;

public class BoundsTester : MonoBehaviour
{
    public int Width;
    public int Length;
    public int Height;

    public Bounds ObjectBounds;
    public BoundsTester Obj2;

    public PathwayChunk PChunk;

    // Start is called before the first frame update
    void Start()
    {
        CalculateBounds();   
    }

    // Update is called once per frame
    void Update()
    {
        CalculateBounds();

        if(Obj2 != null)
        {
            if(ObjectBounds.Intersects(Obj2.ObjectBounds))
            {
                Debug.LogError("Intersecting!!");   
            }
        }
    }

    private void CalculateBounds()
    {
        // With no MeshRenderer anywhere below, this stays a zero-size point at the position.
        ObjectBounds = new Bounds(transform.position, Vector3.zero);

        RecusiveCalc(transform, ref ObjectBounds);
    }

    private void RecusiveCalc(Transform t, ref Bounds bounds)
    {
        var mr = t.GetComponent<MeshRenderer>();

        if(mr != null)
        {
            // Zero size means no renderer found yet, so the first one replaces the placeholder
            // instead of stretching it to include this position.
            if(bounds.size == Vector3.zero)
            {
                bounds = new Bounds(mr.bounds.center, mr.bounds.size);
            }
            else
            {
                bounds.Encapsulate(mr.bounds);
            }
        }

        for (int i = 0; i < t.childCount; i++)
        {
            RecusiveCalc(t.GetChild(i), ref bounds);
        }
    }

    void OnDrawGizmos()
    {
        CalculateBounds();

        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(ObjectBounds.center, ObjectBounds.size);
    }
}

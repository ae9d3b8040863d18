// Stand-in for MegaFiers (spline shapes and path following): a shape component and a follower that keeps its settings; no spline is evaluated.
using UnityEngine;

public enum MegaRepeatMode { Loop, Clamp, PingPong, None }

public partial class MegaShape : MonoBehaviour
{
}

public partial class MegaPathFollow : MonoBehaviour
{
    public MegaShape target;
    public MegaRepeatMode loopmode = MegaRepeatMode.Loop;
    public bool rot;
    public Vector3 rotate;
    public bool UseDistance;
    public bool animate = true;
    public float speed = 1f;
}

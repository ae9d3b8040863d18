using UnityEngine;

namespace GarneLia
{
    /// <summary>
    /// One point of a lane; vehicles drive from node to node and are reset onto nodes.
    /// </summary>
    public class WaypointNode : MonoBehaviour
    {
    }
}

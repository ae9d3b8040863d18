using System.Collections.Generic;
using UnityEngine;

namespace GarneLia
{
    /// <summary>
    /// A lane: its nodes in driving order. Index is the lane from the left (0 outer left to 3
    /// outer right); PathManager joins it to its neighbour lanes and to the same lane of the next
    /// chunk.
    /// </summary>
    public class WaypointPath : MonoBehaviour
    {
        public int Index;
        public List<WaypointNode> WPNodeList = new List<WaypointNode>();

        /// <summary>
        /// The lanes of the chunk this path belongs to; null for a path outside a chunk.
        /// </summary>
        public ChunkPaths Lanes { get; set; }

        /// <summary>
        /// The same lane on the following chunk; null where the road ends.
        /// </summary>
        public WaypointPath NextPath { get; set; }
    }
}

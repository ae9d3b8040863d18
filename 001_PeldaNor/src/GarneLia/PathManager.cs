using UnityEngine;

namespace GarneLia
{
    /// <summary>
    /// Joins the lanes of the current chunk to each other and to the same lanes of the next
    /// chunk, so drivers can change lanes and drive on from chunk to chunk.
    /// </summary>
    public class PathManager : MonoBehaviour
    {
        public void UpdatePaths(BaseChunk current, BaseChunk next)
        {
            if (current == null)
            {
                return;
            }
            // The last chunk is reported as its own next one; its lanes end the road.
            var following = (next != null && next != current) ? next.Paths : null;
            Join(current.Paths, following);
            if (following != null)
            {
                Join(following, null);
            }
        }

        private void Join(ChunkPaths lanes, ChunkPaths following)
        {
            if (lanes == null)
            {
                return;
            }
            for (int i = 0; i < 4; i++)
            {
                var path = lanes.GetPath(i);
                if (path == null)
                {
                    continue;
                }
                path.Lanes = lanes;
                if (following != null)
                {
                    path.NextPath = following.GetPath(i);
                }
            }
        }
    }
}

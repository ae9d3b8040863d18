/*
 * A pathway chunk that reports type Start, which ChunkManager chooses for the opening chunk.
 */
using UnityEngine;

namespace GarneLia
{
    public class StartChunk : PathwayChunk
    {
        public override ChunkType ChunkType => ChunkType.Start;
    }
}

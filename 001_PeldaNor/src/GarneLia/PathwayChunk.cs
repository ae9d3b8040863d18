/*
 * Base chunk that reports type Pathway and a fixed width of 250. EndChunk and StartChunk derive
 * from it.
 */
using UnityEngine;

namespace GarneLia
{
    public class PathwayChunk : BaseChunk
    {
        public override ChunkType ChunkType
        {
            get { return ChunkType.Pathway; }
        }

        public override int Width
        {
            get
            {
                return 250;
            }
        }
    }
}

/*
 * A pathway chunk that reports ChunkType.End, the type chosen when the remaining level length
 * reaches zero. Its Initialize just defers to the base, and Unity ensures it has a BoxCollider.
 */
using UnityEngine;
using FlyAngry;

namespace GarneLia
{
    [RequireComponent(typeof(BoxCollider))]
    public class EndChunk : PathwayChunk
    {
        public override ChunkType ChunkType
        {
            get { return ChunkType.End; }
        }

        public override void Initialize(ChunkManager manager, MyRandom random, Random.State rState, LevelSpawnParameters parameters, int difficultyThreshold)
        {
            base.Initialize(manager, random, rState, parameters, difficultyThreshold);
        }
    }
}

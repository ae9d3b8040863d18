/*
 * A track chunk fixed at 250 units wide that reports the Challenge type and names the spawn type
 * its challenge uses.
 */
using UnityEngine;

namespace FlyAngry
{
    public class ChallengeChunk : BaseChunk
    {
        public override int Width
        {
            get { return 250; }
        }

        public override ChunkType ChunkType
        {
            get { return global::FlyAngry.ChunkType.Challenge; }
        }

        public SpawnType ChallengeType;
    }
}

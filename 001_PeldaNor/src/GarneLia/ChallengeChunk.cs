/*
 * Chunk of fixed width 250 that reports ChunkType.Challenge and carries an inspector-set
 * ActorType.
 */
namespace GarneLia
{
    public class ChallengeChunk : BaseChunk
    {
        public ActorType ChallengeType;
        public override int Width
        {
            get { return 250; }
        }
        public override ChunkType ChunkType
        {
            get { return ChunkType.Challenge; }
        }
    }
}

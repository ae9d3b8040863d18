/*
 * Chunk reporting the Pathway type and a fixed width of 250.
 */
namespace FlyAngry
{
	public class PathwayChunk : BaseChunk
	{
		public override ChunkType ChunkType { get { return ChunkType.Pathway; } }
		public override int Width { get { return 250; } }
	}
}

/*
 * Pathway chunk typed as Start that exposes a SlingshotAnchor transform.
 */
using UnityEngine;

namespace FlyAngry
{
	public class StartChunk : PathwayChunk
	{
		public Transform SlingshotAnchor;

		public override ChunkType ChunkType { get { return ChunkType.Start; } }
	}
}

/*
 * Last pathway chunk. Initialize turns its BoxCollider into a trigger, and a living bird entering
 * that trigger starts landing at LandingAnchor's position.
 */
using UnityEngine;

namespace FlyAngry
{
	/// <summary>
	/// RequireComponent makes Unity add the BoxCollider alongside this component.
	/// </summary>
	[RequireComponent(typeof(BoxCollider))]
	public class EndChunk : PathwayChunk
	{
		public Transform LandingAnchor;

		public override ChunkType ChunkType { get { return ChunkType.End; } }

		public override void Initialize(ChunkManager manager, MyRandom random, Random.State rState, LevelSpawnParameters parameters, int difficultyThreshold)
		{
			base.Initialize(manager, random, rState, parameters, difficultyThreshold);

			BoxCollider box = GetComponent<BoxCollider>();
			if (box != null)
			{
				box.isTrigger = true;
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			BaseFlier bird = other.gameObject.GetComponent<BaseFlier>();

			// Dead birds are ignored, so no landing starts after death.
			if (bird != null && !bird.IsDead)
			{
				bird.StartLanding(LandingAnchor.position);
			}
		}
	}
}

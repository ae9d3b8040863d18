/*
 * Obstacle actor. Its new GameObject, SelfDespawn and Bounds hide GameActor's members rather than
 * override them.
 */
using UnityEngine;

namespace GarneLia
{
	public class RoadBlock : GameActor, IRoadBlock
	{
		public new GameObject GameObject => gameObject;

		public new bool SelfDespawn { get; private set; }

		public new Bounds Bounds { get; set; }
	}
}

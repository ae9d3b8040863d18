/*
 * Spawns ActorType.Redneck and initializes it with this point's AI vehicle parameters.
 */
using UnityEngine;

namespace GarneLia
{
	public class RedneckSpawnPoint : BaseSpawnPoint
	{
		public AIVehicleParameters Parameters;
		public override ActorType ActorType => ActorType.Redneck;
		protected override void InitializeSpawnable(GameActor sObj)
		{
			sObj.Initialize(Parameters);
		}
	}
}

/*
 * Spawns ActorType.HippiePickup and initializes it with this point's AI vehicle parameters.
 */
using UnityEngine;

namespace GarneLia
{
	public class HippieSpawnPoint : BaseSpawnPoint
	{
		public AIVehicleParameters Parameters;
		public override ActorType ActorType => ActorType.HippiePickup;
		protected override void InitializeSpawnable(GameActor sObj)
		{
			sObj.Initialize(Parameters);
		}
	}
}

/*
 * Spawn point for ActorType.Highway. It passes its detection distance and vehicle speed settings
 * to the spawned actor's Initialize.
 */
using UnityEngine;

namespace GarneLia
{
	public class HighwaySpawnPoint : BaseSpawnPoint
	{
		public HighwayParameters Parameters;
		public override ActorType ActorType => ActorType.Highway;
		protected override void InitializeSpawnable(GameActor sObj)
		{
			sObj.Initialize(Parameters);
		}
	}
	
	[System.Serializable]
	public class HighwayParameters: ISpawnPointParameters
	{
		public float DetectionDistance = 150;
		public float VehicleSpeed = 0.3f;
	}
}

/*
 * Spawn point for ActorType.Train. It passes its detection distance and train speed settings to
 * the spawned actor's Initialize.
 */
namespace GarneLia
{
	public class TrainSpawnPoint : BaseSpawnPoint
	{
		public TrainParameters Parameters;
		public override ActorType ActorType => ActorType.Train;
		protected override void InitializeSpawnable(GameActor sObj)
		{
			sObj.Initialize(Parameters);
		}
	}
	
	[System.Serializable]
	public class TrainParameters: ISpawnPointParameters
	{
		public float DetectionDistance = 150;
		public float TrainSpeed = 0.3f;
	}
}

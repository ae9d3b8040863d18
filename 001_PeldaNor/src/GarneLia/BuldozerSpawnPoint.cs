/*
 * Spawn point for ActorType.Buldozer. It hands its serializable BulldozerParameters, holding a
 * Power value that defaults to 1500, to the spawned actor's Initialize.
 */
namespace GarneLia
{
    public class BuldozerSpawnPoint : BaseSpawnPoint
    {
        public BulldozerParameters Parameters;
        
        public override ActorType ActorType => ActorType.Buldozer;

        protected override void InitializeSpawnable(GameActor sObj)
        {
            sObj.Initialize(Parameters);
        }
    }
    
    [System.Serializable]
    public class BulldozerParameters: ISpawnPointParameters
    {
        public float Power = 1500;
    }
}

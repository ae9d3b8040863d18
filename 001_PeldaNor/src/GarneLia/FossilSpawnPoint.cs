/*
 * Spawn point that spawns the prefab registered for ActorType.Fossil.
 */
namespace GarneLia
{
    public class FossilSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.Fossil;
    }
}

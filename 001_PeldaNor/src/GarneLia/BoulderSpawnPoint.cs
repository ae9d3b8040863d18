/*
 * Spawn point that spawns the prefab registered for ActorType.Boulder.
 */
namespace GarneLia
{
    public class BoulderSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.Boulder;
    }
}

/*
 * Spawn point that spawns the prefab registered for ActorType.Hole.
 */
namespace GarneLia
{
    public class HoleSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.Hole;
    }
}

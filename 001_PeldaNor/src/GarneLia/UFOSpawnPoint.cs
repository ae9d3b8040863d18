/*
 * Spawn point that spawns the prefab registered for ActorType.UFO.
 */
namespace GarneLia
{
    public class UFOSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.UFO;
    }
}

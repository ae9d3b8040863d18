/*
 * Spawn point that spawns the prefab registered for ActorType.Geyzer.
 */
namespace GarneLia
{
    public class GeyserSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.Geyzer;
    }
}

/*
 * Spawn point that spawns the prefab registered for ActorType.Cloud.
 */
namespace GarneLia
{
    public class CloudSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.Cloud;
    }
}

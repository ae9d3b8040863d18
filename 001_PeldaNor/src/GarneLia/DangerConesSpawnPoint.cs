/*
 * Spawn point that spawns the prefab registered for ActorType.DangerCones.
 */
namespace GarneLia
{
    public class DangerConesSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.DangerCones;
    }
}

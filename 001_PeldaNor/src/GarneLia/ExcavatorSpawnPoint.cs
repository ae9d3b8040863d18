/*
 * Spawn point that spawns the prefab registered for ActorType.Excavator.
 */
namespace GarneLia
{
    public class ExcavatorSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.Excavator;
    }
}

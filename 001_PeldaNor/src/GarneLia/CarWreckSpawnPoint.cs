/*
 * Spawn point that spawns the prefab registered for ActorType.CarWreck.
 */
namespace GarneLia
{
    public class CarWreckSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.CarWreck;
    }
}

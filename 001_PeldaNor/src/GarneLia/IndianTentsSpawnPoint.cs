/*
 * Spawn point that spawns the prefab registered for ActorType.IndianTents.
 */
namespace GarneLia
{
    public class IndianTentsSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.IndianTents;
    }
}

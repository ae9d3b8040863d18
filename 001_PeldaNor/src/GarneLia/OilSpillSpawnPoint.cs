namespace GarneLia
{
    /// <summary>
    /// Spawn point for oil spills.
    /// </summary>
    public class OilSpillSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.OilSpill;
    }
}

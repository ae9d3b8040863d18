namespace GarneLia
{
    /// <summary>
    /// Spawn point for fuel cans.
    /// </summary>
    public class PetrolCanSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.PetrolCan;
    }
}

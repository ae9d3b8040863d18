namespace GarneLia
{
    /// <summary>
    /// Spawn point for oil derricks.
    /// </summary>
    public class OilDerrickSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.OilDerrick;
    }
}

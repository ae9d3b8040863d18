namespace GarneLia
{
    /// <summary>
    /// Spawn point for tornadoes.
    /// </summary>
    public class TornadoSpawnPoint : BaseSpawnPoint
    {
        public override ActorType ActorType => ActorType.Tornado;
    }
}

namespace FlyAngry
{
    /// <summary>
    /// Boxing-glove trap; BigRedBird's power knocks it out like the other traps.
    /// </summary>
    public class GloveTrapControl : Spawnable
    {
    }
}

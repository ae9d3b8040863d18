namespace FlyAngry
{
    /// <summary>
    /// Pig fighter plane; BigRedBird's power knocks it out like the other flying hazards.
    /// </summary>
    public class FighterPig : Spawnable
    {
    }
}

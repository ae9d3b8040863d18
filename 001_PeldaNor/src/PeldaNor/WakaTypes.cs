namespace PeldaNor
{
    /// <summary>
    /// A bubble of the Waka game: it rises until it is popped or recycled.
    /// </summary>
    public interface IWakaBubble
    {
        bool IncreasesScore();
    }

    /// <summary>
    /// Whether a Waka round is running; bubbles spawn and pops count only while Playing.
    /// </summary>
    public enum WakaGameState
    {
        Closed,
        Playing
    }
}

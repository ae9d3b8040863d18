namespace PeldaNor
{
    /// <summary>
    /// The difficulty tiers in order; BubblezorStore casts the tier number 0..2 to it.
    /// </summary>
    public enum SegmentDifficulty
    {
        EASY,
        MEDIUM,
        HARD
    }
}

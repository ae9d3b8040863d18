namespace PeldaNor
{
    /// <summary>
    /// The mini-games a surprise can open.
    /// </summary>
    public enum SurpriseryMiniGameType
    {
        Arkanoid,
        Bubblezor,
        Bucket,
        Memory
    }
}

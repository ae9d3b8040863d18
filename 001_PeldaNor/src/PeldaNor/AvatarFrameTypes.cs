namespace PeldaNor
{
    /// <summary>
    /// The corner the avatar frame slides in from, and the direction it slides.
    /// </summary>
    public enum CornerSlideType
    {
        UpperLeftHorizontal,
        UpperLeftVertical,
        UpperRightHorizontal,
        UpperRightVertical,
        LowerLeftHorizontal,
        LowerLeftVertical,
        LowerRightHorizontal,
        LowerRightVertical
    }

    /// <summary>
    /// Where stars a child gains come from.
    /// </summary>
    public enum StarSource
    {
        Content,
        SurpriseryGame,
        MascotGame,
        WatchVideo
    }

    /// <summary>
    /// What a child spends stars on.
    /// </summary>
    public enum StarUsers
    {
        DrawAndPaint
    }
}

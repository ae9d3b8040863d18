namespace PeldaNor.Services.Video
{
    /// <summary>
    /// How the video section was opened: a catalog browser, a ready playlist, a single channel or
    /// the onboarding video.
    /// </summary>
    public enum VideoOpeningContext
    {
        CATALOG,
        SERVICE,
        // The catalog browser's older name, which the close and analytics renderers still use.
        CHANNEL = CATALOG,
        ONBOARDING
    }

    /// <summary>
    /// Where the player draws: the flat screen or the inside of the 360 sphere.
    /// </summary>
    public enum VideoSurface
    {
        PLANE,
        SPHERE
    }
}

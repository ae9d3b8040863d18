namespace DorraFen
{
    /// <summary>
    /// Sound effects played by ADAudioPlayer.
    /// </summary>
    public enum ADAudioType
    {
        Draw,
        Transformation,
        Explosion
    }

    /// <summary>
    /// The collider a stroke keeps: an open edge or a closed outline of the line's width.
    /// </summary>
    public enum ADColliderTypeChoices
    {
        Edge_Collider,
        Polygon_Collider
    }

    /// <summary>
    /// What a stroke does when the pointer hits a collider: follow its edge or stop the collider there.
    /// </summary>
    public enum ADOverlapHandlingChoices
    {
        Follow_The_Edge,
        Cut_After_Collision
    }

    /// <summary>
    /// How strokes are matched to the steps of an ADDrawStepByStep sheet.
    /// </summary>
    public enum StepByStepType
    {
        StepByStep,
        LimitedSteps,
        UnlimitedSteps
    }
}

namespace QuariRio
{
    /// <summary>
    /// Sound effects requested through PDPlayAudioShot and PDStopAudioShot.
    /// </summary>
    public enum PDAudioType
    {
        Draw,
        Transformation,
        Explosion
    }

    /// <summary>
    /// The collider a stroke keeps: an open edge or a closed outline of the line's width.
    /// </summary>
    public enum PDColliderTypeChoices
    {
        EdgeCollider,
        PolygonCollider
    }

    /// <summary>
    /// What a stroke does when the pointer hits a collider: follow its edge or stop the collider there.
    /// </summary>
    public enum PDOverlapHandlingChoices
    {
        FollowTheEdge,
        CutAfterCollision
    }
}

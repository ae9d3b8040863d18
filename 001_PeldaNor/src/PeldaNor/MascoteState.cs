namespace PeldaNor
{
    /// <summary>
    /// What the hub's mascot is doing; it only starts a new animation from Idle.
    /// </summary>
    public enum MascoteState
    {
        Idle,
        Blinking,
        Jumping,
        Sleeping,
        Waving
    }
}

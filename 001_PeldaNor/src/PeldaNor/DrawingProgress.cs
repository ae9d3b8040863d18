namespace PeldaNor
{
    /// <summary>
    /// Milestones a child reaches on a drawing.
    /// </summary>
    public enum DrawingProgress
    {
        STARTED_DRAWING,
        FINISHED_DRAWING
    }
}

namespace CalraTra
{
    /// <summary>
    /// The room's spots that lead to a content: the magic paintings easel, the free drawings wall
    /// and the photo drawings wall.
    /// </summary>
    public enum KidsRoom_Area
    {
        MagicPaint,
        FreeDraw,
        CameraDraw
    }
}

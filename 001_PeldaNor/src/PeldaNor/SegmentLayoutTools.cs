namespace PeldaNor
{
    /// <summary>
    /// The paint tools of the segment editor, in the order of its tool buttons.
    /// </summary>
    public enum TypeTool
    {
        COLORED,
        STAR,
        BARRIER,
        GOAL,
        DELETE
    }

    /// <summary>
    /// Colour IDs of segment cells: RANDOM picks one when the board is built; the others are
    /// 1-based indexes into the colour list.
    /// </summary>
    public enum ColorType
    {
        RANDOM,
        COLOR_1,
        COLOR_2,
        COLOR_3,
        COLOR_4
    }
}

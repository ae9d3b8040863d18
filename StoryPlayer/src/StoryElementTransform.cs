/*
 * Pivot options: left, center or right horizontally, and top, center or bottom vertically.
 */
namespace StoryPlayer
{
    public enum StoryElementTransformHorizontalPivot
    {

        Left,

        Center,

        Right
    }

    public enum StoryElementTransformVerticalPivot
    {

        Top,

        Center,

        Bottom
    }
}

/*
 * EnhancedScrollerCellView subclass that adds no members of its own.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;

namespace PeldaNor
{
    public class BaseAvatarCell : EnhancedScrollerCellView
    {
    }
}

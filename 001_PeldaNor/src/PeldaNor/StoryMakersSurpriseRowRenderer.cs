/*
 * One scroller row whose fixed item slots set how many surprises fit per row.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;

namespace PeldaNor
{
    public class StoryMakersSurpriseRowRenderer : EnhancedScrollerCellView
    {
        public StoryMakersSurpriseItemSelectionRenderer[] ItemRenderers;
    }
}

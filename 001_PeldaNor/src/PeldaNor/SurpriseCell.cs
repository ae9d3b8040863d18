/*
 * Drives one scroller row holding a top surprise slot and an optional bottom slot, binding data to
 * them, finding which slot shows a given surprise, and clearing both.
 */
using UnityEngine;
using StoryPlayer.EnhancedUI.EnhancedScroller;

namespace PeldaNor
{
    public class SurpriseCell : EnhancedScrollerCellView
    {
        public SurpriseCellItem Top;
        public SurpriseCellItem Bottom;

        public SurpriseCellItem GetCellItemForSurprise(SurpriseItem item)
        {
            if (Top.IsLinkedToSurprise(item))
            {
                return Top;
            }

            // Bottom may be unassigned, so it is checked for null before matching.
            if (Bottom != null && Bottom.IsLinkedToSurprise(item))
            {
                return Bottom;
            }

            return null;
        }

        public void SetData(SurpriseCellData sData)
        {
            Top.SetData(sData.Top, sData.Delay);

            if (sData.Bottom != null)
            {
                Bottom.SetData(sData.Bottom, sData.Delay);
            }

            // The delay is consumed on first bind, so binding the same data object again animates
            // with no delay.
            sData.Delay = 0;
        }

        public void Clear()
        {
            Top.Clear();
            Bottom.Clear();
        }
    }
}

/*
 * Serializable placement of an element relative to its parent's edges: an alignment on each axis
 * and a distance from the aligned edge. The three factories pin a corner and apply the same
 * padding on both axes, so TopRight(20) means right and top alignment with both distances set to
 * 20.
 */
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
    [System.Serializable]
    public struct StoryElementPosition
    {
		public VerticalAlignment VerticalAlignment;
		public HorizontalAlignment HorizontalAlignment;
        public int VerticalDistance;
        public int HorizontalDistance;

		public static StoryElementPosition TopRight(int padding)
		{
			return new StoryElementPosition
			{
				HorizontalAlignment = HorizontalAlignment.Right,
				VerticalAlignment = VerticalAlignment.Top,
				VerticalDistance = padding,
				HorizontalDistance = padding
			};
		}

		public static StoryElementPosition BottomRight(int padding)
		{
			return new StoryElementPosition
			{
				HorizontalAlignment = HorizontalAlignment.Right,
				VerticalAlignment = VerticalAlignment.Bottom,
				VerticalDistance = padding,
				HorizontalDistance = padding
			};
		}

		public static StoryElementPosition BottomLeft(int padding)
		{
			return new StoryElementPosition
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Bottom,
				VerticalDistance = padding,
				HorizontalDistance = padding
			};
		}

    }
}

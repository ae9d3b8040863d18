/*
 * Serializable position, rotation and pivot of an element. The corner factories all build through
 * one helper that sets both edge distances to the same padding and creates a new default pivot,
 * leaving rotation at zero; the story's navigation buttons use them with a padding of 20.
 */
using System;
using StoryPlayer;

namespace PeldaNor.StoryPlayer {
	[System.Serializable]
	public class StoryElementTransform
	{	
		public StoryElementPosition Position;
		public int Rotation;
		public StoryElementTransformPivot Pivot;

		public static StoryElementTransform TopRight(int padding)
		{
			return At(HorizontalAlignment.Right, VerticalAlignment.Top, padding);
		}

		public static StoryElementTransform BottomRight(int padding)
		{
			return At(HorizontalAlignment.Right, VerticalAlignment.Bottom, padding);
		}

		public static StoryElementTransform BottomLeft(int padding)
		{
			return At(HorizontalAlignment.Left, VerticalAlignment.Bottom, padding);
		}

		/// <summary>
		/// Centred on a point padding away from both edges of the given corner.
		/// </summary>
		static StoryElementTransform At(HorizontalAlignment horizontal, VerticalAlignment vertical, int padding)
		{
			return new StoryElementTransform
			{
				Position = new StoryElementPosition
				{
					HorizontalAlignment = horizontal,
					VerticalAlignment = vertical,
					HorizontalDistance = padding,
					VerticalDistance = padding
				},
				Pivot = new StoryElementTransformPivot()
			};
		}
	}
}

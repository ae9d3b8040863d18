using System;

namespace StoryPlayer
{
	/// <summary>
	/// The point of an element that its position places; centred unless the story says otherwise.
	/// </summary>
	[Serializable]
	public class StoryElementTransformPivot
	{
		public StoryElementTransformHorizontalPivot HorizontalPivot = StoryElementTransformHorizontalPivot.Center;
		public StoryElementTransformVerticalPivot VerticalPivot = StoryElementTransformVerticalPivot.Center;
	}
}

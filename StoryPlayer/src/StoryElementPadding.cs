using System;

namespace StoryPlayer
{
	/// <summary>
	/// Space between an element's edges and its content.
	/// </summary>
	[Serializable]
	public class StoryElementPadding
	{
		public int Left;
		public int Right;
		public int Top;
		public int Bottom;

		public static StoryElementPadding NoPadding
		{
			get { return new StoryElementPadding(); }
		}
	}
}

/*
 * A serializable data holder for a painting activity, keeping its image as a string.
 */
using System;

namespace StoryPlayer
{
	[Serializable]
	public class StoryPaintingActivity
	{
		public string Image;
	}
}

/*
 * A serializable pair of float bounds, Min and Max.
 */
using System;

namespace StoryPlayer
{
	[Serializable]
	public struct RandomValue
	{
		public float Min;
		public float Max;
	}
}

/*
 * A serializable position made of a horizontal and a vertical alignment, each paired with an
 * integer distance.
 */
using System;
using UnityEngine;

namespace StoryPlayer
{
	[Serializable]
	public struct StoryElementPosition
	{
		public HorizontalAlignment HorizontalAlignment;
		public VerticalAlignment VerticalAlignment;
		public int HorizontalDistance;
		public int VerticalDistance;
	}
}

/*
 * Serializable float pairs for game element sizes and vectors, each field defaulting to 10.
 */
using System;
using UnityEngine;

namespace StoryPlayer
{
	[Serializable]
	public class StoryGameElementSize
	{
		public float Width = 10;
		public float Height = 10;
	}

	[Serializable]
	public class StoryGameElementVector
	{
		public float x = 10;
		public float y = 10;
	}
}

using System;

namespace PeldaNor.StoryPlayer {
	[System.Serializable]
	public class StoryElementTransform
	{	
		public StoryElementPosition Position;
		public int Rotation;
	}
}

/*
 * Serializable spritesheet frame size, image count, delay in milliseconds and looping; the default
 * Delay of 100 gives 0.1 seconds.
 */
using StoryPlayer;
namespace PeldaNor.StoryPlayer
{
	[System.Serializable]
	public class StorySpritesheetAttributes
	{	
		public int SingleImageWidth;
		public int SingleImageHeight;
		public int NumberOfImages;
		public int Delay = 100;
		public bool Loop = true;

		public float DelayInSeconds {
			get {
				return Delay / 1000f;
			}
		}
	}
}

/*
 * Serializable memory-game settings: grid width and height, card images, card back.
 */
namespace PeldaNor.StoryPlayer
{
	[System.Serializable]
	public class StoryMemoryGame
	{
		public int Width;
		public int Height;
		public string[] Images;
		public string CardBackImage;

	}
}

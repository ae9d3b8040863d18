/*
 * Serializable bucket-game settings: paddle, good and bad images, and an objective score.
 */
namespace PeldaNor.StoryPlayer
{
	[System.Serializable]
	public class StoryBucketGame
	{
		public string PaddleImage;
		public string GoodImage;
		public string BadImage;
		public int ObjectiveScore;
		
	}
}

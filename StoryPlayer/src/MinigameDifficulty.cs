/*
 * Easy is 0, so Normal, Medium and Hard are 1, 2 and 3.
 */
namespace StoryPlayer
{
	public enum MinigameDifficulty
	{
		Easy = 0,
		Normal,
		Medium,
		Hard
	}
}

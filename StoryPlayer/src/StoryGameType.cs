/*
 * Mini-game types starting at Bucket, which is 0, with no None value.
 */
namespace StoryPlayer
{
	public enum StoryGameType
	{
		Bucket,
		Memory,
		Quizz,
		Arkanoid,
		JigsawPuzzle,
		SlidePuzzle,
		DrawingActivity,
		Whac
	}
}

/*
 * Slide puzzle limits of two to ten columns and rows, plus a piece distance threshold of 0.05.
 */
namespace StoryPlayer.SlidePuzzle
{
	public static class SlidePuzzleConstants
	{
		public const int MIN_COLUMNS = 2;
		public const int MIN_ROWS = 2;
		public const int MAX_COLUMNS = 10;
		public const int MAX_ROWS = 10;
		public const float PIECE_DISTANCE_THRESHOLD = .05f;
	}
}

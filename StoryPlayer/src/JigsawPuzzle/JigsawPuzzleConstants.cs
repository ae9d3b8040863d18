/*
 * Tuning constants for the jigsaw puzzle: piece-count thresholds and piece sizes for each
 * difficulty, distance, tween and highlight values, and column and row limits from two to eight.
 */
namespace StoryPlayer.JigsawPuzzle
{
	public static class JigsawPuzzleConstants
	{
		public const int EASY_PIECES_THRESHOLD = 9;
		public const int NORMAL_PIECES_THRESHOLD = 15;
		public const int MEDIUM_PIECES_THRESHOLD = 25;
		public const int HARD_PIECES_THRESHOLD = 36;

		public const float EASY_PIECE_SIZE = 1.3f;
		public const float NORMAL_PIECE_SIZE = 1.5f;
		public const float MEDIUM_PIECE_SIZE = 1.15f;
		public const float HARD_PIECE_SIZE = 0.9f;

		public const float DISTANCE_THRESHOLD = 0.8f;
		public const float TWEEN_PIECE_SPEED = 0.3f;
		public const float HIGHLIGHT_PIECE_AMOUNT = 1.5f;

		public const int MAX_COLUMNS = 8;
		public const int MAX_ROWS = 8;

		public const int MIN_COLUMNS = 2;
		public const int MIN_ROWS = 2;
	}
}

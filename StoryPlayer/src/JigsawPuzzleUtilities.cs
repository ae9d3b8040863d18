/*
 * Provides static layout helpers for the jigsaw puzzle: converting world bounds to a screen
 * rectangle, choosing a piece size from the piece count, and fitting the main camera's
 * orthographic size to the puzzle.
 */
using UnityEngine;

namespace StoryPlayer
{
	namespace JigsawPuzzle
	{
		public static class JigsawPuzzleUtilities
		{
			public static Rect BoundsToScreenRect(Bounds bounds)
			{
				// Get min and max X and Y
				Vector3 minScreenBounds = Camera.main.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0));
				Vector3 maxScreenBounds = Camera.main.WorldToScreenPoint(new Vector3(bounds.max.x , bounds.min.y, 0));

				// The origin is the top-left corner, with y flipped so it counts down from the
				// screen's top. The height is the top's screen y minus the bottom's.
				return new Rect(minScreenBounds.x, Screen.height - minScreenBounds.y, maxScreenBounds.x - minScreenBounds.x, minScreenBounds.y - maxScreenBounds.y);
			}

			public static float GetPieceSize(int columns, int rows)
			{
				// For example, 3x3 = 9 gives 1.3, 3x5 = 15 gives 1.5, 5x5 = 25 gives 1.15, and 6x6
				// = 36 gives 0.9.
				int sizeRatio = columns * rows;

				if (sizeRatio <= 9)
					return 1.3f;
				
				if(sizeRatio <= 15)
					return 1.5f;
				
				if (sizeRatio <= 25)
					return 1.15f;
				
				return 0.9f;
			}

			public static void CalculateCameraBound(Bounds screenBounds)
			{
				float screenRatio = (float)Screen.width / (float)Screen.height;
				float puzzleRatio = screenBounds.size.x / screenBounds.size.y;

				// When the screen is at least as wide as the puzzle relative to height, height
				// decides the size; a 6-high puzzle gives 6/2 + 1 = 4, clamped up to 5. Otherwise
				// the size is scaled by puzzleRatio/screenRatio, so ratios 2 and 1.5 on a 6-high
				// puzzle give 3 × 1.333 + 1 = 5.
				if (screenRatio >=  puzzleRatio)
				{
					Camera.main.orthographicSize = Mathf.Clamp(screenBounds.size.y / 2f + 1f, 5f, 10f);
					Debug.Log(Camera.main.orthographicSize);
				}
				else
				{
					float differenceInSize = puzzleRatio / screenRatio;
					Camera.main.orthographicSize = Mathf.Clamp(screenBounds.size.y / 2f * differenceInSize + 1f, 5f, 10f);
					Debug.Log(Camera.main.orthographicSize);
				}
			}
		}
	}
}

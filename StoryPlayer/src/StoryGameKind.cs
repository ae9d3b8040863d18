/*
 * Kinds of mini-game led by None; StoryGameType lists the same kinds without None, so their
 * numeric values differ by one.
 */
using UnityEngine;

namespace StoryPlayer
{
	public enum StoryGameKind
	{
		None,
		Bucket,
		Memory,
		Quizz,
		Arkanoid,
		JigsawPuzzle,
		SlidePuzzle,
		DrawingActivity,
		Whac,
	}
}

/*
 * A serializable jigsaw puzzle game configuration that checks its own settings, turns them into
 * runtime game parameters, and lists the image and audio resources it uses. Validate collects
 * every failed check into one result instead of stopping at the first. GameParams copies the
 * stored fields onto a default parameter set, turning resources into a sprite and audio clips on
 * the way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	[Serializable]
	public class StoryJigsawPuzzleGame : IStoryGame, IStoryValidatable
	{
		public int               PuzzleColumns           = 0;
		public int               PuzzleRows              = 0;
		public StoryImageResource PuzzleImage;

		public float BackgroundTransparency = 0.25f;
		public bool  ShowOnBoarding         = false;

		public StoryAudioResource PickPieceSound;
		public StoryAudioResource MatchPieceSound;
		public StoryAudioResource MoveBackPieceSound;
		public StoryAudioResource CompletePuzzleSound;
		public StoryAudioResource ScramblePuzzleSound;

		public StoryValidationResult Validate()
		{
			StoryValidationResult validationResult = new StoryValidationResult();

			// An empty image is reported but does not stop the checks that follow, so one result
			// can carry up to three errors.
			if (PuzzleImage.IsEmpty)
			{
				validationResult.AddError(new StoryValidationError("Jigsaw Puzzle Game: A puzzle image is required!"));
			}

			// Both limits are inclusive and shared by both dimensions: 2x2 through 8x8 pass, while
			// 9 columns or 1 row fails, giving a single error either way.
			if (PuzzleColumns < 2 || PuzzleColumns > 8 || PuzzleRows < 2 || PuzzleRows > 8)
			{
				validationResult.AddError(new StoryValidationError("Jigsaw Puzzle Game: Column and Row size must be inside the range [2-8]"));
			}

			// Inclusive range, so both 0.0 and 1.0 are accepted.
			if (BackgroundTransparency < 0.0f || BackgroundTransparency > 1.0f )
			{
				validationResult.AddError(new StoryValidationError("Jigsaw Puzzle Game: Background transparency must be inside the range [0.0 - 1.0]"));
			}

			return validationResult;
		}

		public StoryGameType GameType
		{
			get
			{
				return StoryGameType.JigsawPuzzle;
			}
		}

		public IGameParams GameParams
		{
			get
			{
				// Starting from the defaults means any parameter not assigned below keeps its
				// default value.
				var jigsawPuzzleGameParams      = StoryPlayer.JigsawPuzzle.JigsawPuzzleGameParams.GetDefault();
				jigsawPuzzleGameParams.PuzzleColumns = PuzzleColumns;
				jigsawPuzzleGameParams.PuzzleRows    = PuzzleRows;
				jigsawPuzzleGameParams.PuzzleImage   = PuzzleImage.MainSprite;

				jigsawPuzzleGameParams.BackgroundTransparency = BackgroundTransparency;
				jigsawPuzzleGameParams.PickPieceSound         = PickPieceSound.ToAudioClip();
				jigsawPuzzleGameParams.MatchPieceSound        = MatchPieceSound.ToAudioClip();
				jigsawPuzzleGameParams.MoveBackPieceSound     = MoveBackPieceSound.ToAudioClip();
				jigsawPuzzleGameParams.CompletePuzzleSound    = CompletePuzzleSound.ToAudioClip();
				jigsawPuzzleGameParams.ScramblePuzzleSound    = ScramblePuzzleSound.ToAudioClip();

				jigsawPuzzleGameParams.ShowOnBoarding         = ShowOnBoarding;

				return jigsawPuzzleGameParams;
			}
		}

		public IEnumerable<StoryImageResource> ImageResources
		{
			get
			{
				yield return PuzzleImage;
			}
		}

		public IEnumerable<StoryAudioResource> AudioResources
		{
			get
			{
				// Each sound is yielded only when it is not empty, so the sequence holds zero to
				// five entries in field order.
				if (!PickPieceSound.IsEmpty)
				{
					yield return PickPieceSound;
				}

				if (!MatchPieceSound.IsEmpty)
				{
					yield return MatchPieceSound;
				}

				if (!MoveBackPieceSound.IsEmpty)
				{
					yield return MoveBackPieceSound;
				}

				if (!CompletePuzzleSound.IsEmpty)
				{
					yield return CompletePuzzleSound;
				}

				if (!ScramblePuzzleSound.IsEmpty)
				{
					yield return ScramblePuzzleSound;
				}
			}
		}

		public IEnumerable<StoryTextAttributes> TextsAttributes
		{
			get
			{
				// An empty sequence: this game declares no text attributes.
				yield break;
			}
		}

		public StoryAction OnGameLost
		{
			get
			{
				// This game gives no follow-up action for a lost game.
				return StoryAction.None;
			}
		}
	}
}

/*
 * Describes a catching mini-game as serializable story data. The data covers images for the
 * paddle, items to catch, dangers and an optional power-up, plus scores, sounds, a score label and
 * element sizes. Validate reports missing required images and a target score below one. GameParams
 * copies these settings onto the defaults from BucketGameParams.GetDefault, converting each
 * resource into the sprite, clip or text attributes the game uses. The resource enumerations list
 * what the story must load and skip optional slots that are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StoryPlayer.BucketGame;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	/// <summary>
	/// Catching game: good items to catch with the paddle, dangers to avoid, and the score to reach.
	/// </summary>
	[Serializable]
	public class StoryBucketGame : IStoryGame, IStoryValidatable
	{
		public StoryImageResource PaddleImage;
		public StoryImageResource[] ItemsToCatch;
		public StoryImageResource[] DangersToPrevent;
		public StoryImageResource PowerUpImage;
		public StoryImageResource PowerUpBackImage;

		/// <summary>
		/// Score the player must reach in the mini-game.
		/// </summary>
		public int TargetScore = 10;
		/// <summary>
		/// Points for each caught item and each danger hit, passed on unchanged as GoodItemScore
		/// and BadItemScore; Validate checks neither value.
		/// </summary>
		public int ItemScore = 1;
		public int DangerScore = 1;

		public StoryAudioResource ItemCaughtSoundEffect;
		public StoryAudioResource DangerHitSoundEffect;
		public StoryAudioResource VictorySoundEffect;

		public StoryText ScoreLabel;
		/// <summary>
		/// Converted with ToVector2 in GameParams; the paddle defaults to 1 wide by 2 high and
		/// items to 1 by 1.
		/// </summary>
		public StoryGameElementSize PaddleSize = new StoryGameElementSize { Width = 1, Height = 2 };
		public StoryGameElementSize ItemSize = new StoryGameElementSize { Width = 1, Height = 1 };
		public bool ShowOnBoarding = false;

		public StoryValidationResult Validate()
		{
			var result = new StoryValidationResult();
			if (PaddleImage.IsEmpty)
				result.AddError(new StoryValidationError("Bucket Game: A paddle image is required!"));
			// Fails when the array is null, has zero entries, or holds any empty image, so two
			// items where the second is empty still give this error.
			if (ItemsToCatch == null || ItemsToCatch.Length == 0 || ItemsToCatch.Any(image => image.IsEmpty))
				result.AddError(new StoryValidationError("Bucket Game: At least one item to catch with an image is required!"));
			// Dangers are optional: a null array passes, but every entry that is present must have
			// an image.
			if (DangersToPrevent != null && DangersToPrevent.Any(image => image.IsEmpty))
				result.AddError(new StoryValidationError("Bucket Game: Every danger needs an image!"));
			if (TargetScore < 1)
				result.AddError(new StoryValidationError("Bucket Game: The target score must be at least 1!"));
			return result;
		}

		public StoryGameType GameType { get { return StoryGameType.Bucket; } }

		public IGameParams GameParams
		{
			get
			{
				var gameParams = BucketGameParams.GetDefault();
				gameParams.PaddleAnimatedSprite = PaddleImage.ToAnimatedSprite();
				gameParams.GoodImages = ItemsToCatch.Select(image => image.ToAnimatedSprite()).ToList();
				// A null danger array becomes an empty list, in line with Validate accepting null.
				gameParams.BadImages = (DangersToPrevent ?? new StoryImageResource[0]).Select(image => image.ToAnimatedSprite()).ToList();
				// Power-up images are optional, and an empty slot gives null instead of a
				// converted sprite. The front image uses ToSprite, while the back image uses
				// ToAnimatedSprite.
				gameParams.PowerSprite = PowerUpImage.IsEmpty ? null : PowerUpImage.ToSprite();
				gameParams.PowerBackSprite = PowerUpBackImage.IsEmpty ? null : PowerUpBackImage.ToAnimatedSprite();
				gameParams.TargetScore = TargetScore;
				gameParams.GoodItemScore = ItemScore;
				gameParams.BadItemScore = DangerScore;
				gameParams.GoodPopClip = ItemCaughtSoundEffect.ToAudioClip();
				gameParams.BadPopClip = DangerHitSoundEffect.ToAudioClip();
				gameParams.VictoryClip = VictorySoundEffect.ToAudioClip();
				gameParams.ScoreAttributes = ScoreLabel.ToGameTextAttributes();
				gameParams.PaddleSize = PaddleSize.ToVector2();
				gameParams.ItemSize = ItemSize.ToVector2();
				gameParams.ShowOnBoarding = ShowOnBoarding;
				return gameParams;
			}
		}

		public IEnumerable<StoryImageResource> ImageResources
		{
			get
			{
				// The paddle and items are yielded without an emptiness check, matching what
				// Validate requires. Power-up images appear only when set.
				yield return PaddleImage;
				foreach (var image in ItemsToCatch)
					yield return image;
				if (DangersToPrevent != null)
					foreach (var image in DangersToPrevent)
						yield return image;
				if (!PowerUpImage.IsEmpty) yield return PowerUpImage;
				if (!PowerUpBackImage.IsEmpty) yield return PowerUpBackImage;
			}
		}

		public IEnumerable<StoryAudioResource> AudioResources
		{
			get
			{
				if (!ItemCaughtSoundEffect.IsEmpty) yield return ItemCaughtSoundEffect;
				if (!DangerHitSoundEffect.IsEmpty) yield return DangerHitSoundEffect;
				if (!VictorySoundEffect.IsEmpty) yield return VictorySoundEffect;
			}
		}

		public IEnumerable<StoryTextAttributes> TextsAttributes
		{
			get { yield return ScoreLabel.Attributes; }
		}

		/// <summary>
		/// The bucket game ends only with a win, so losing triggers no story action.
		/// </summary>
		public StoryAction OnGameLost
		{
			get { return StoryAction.None; }
		}
	}
}

/*
 * Describes an authored brick-breaker page. Validate reports content the game cannot run without.
 * GameParams converts the resources into sprites, clips and vectors on top of ArkanoidGameParams
 * defaults. ImageResources, AudioResources and TextsAttributes list what the page uses. GameParams
 * and ImageResources both walk Blocks with no null check, so they need the non-empty block list
 * that Validate's first check demands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StoryPlayer.Arkanoid;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	/// <summary>
	/// Brick-breaker game: the blocks of the level, the paddle and ball art, lives and score.
	/// </summary>
	[Serializable]
	public class StoryArkanoidGame : IStoryGame, IStoryValidatable
	{
		public ArkanoidBlockResource[] Blocks;
		public StoryImageResource PaddleImage;
		public StoryImageResource BallImage;
		public StoryImageResource PowerUpImage;
		public StoryImageResource PowerUpBackImage;
		public StoryImageResource LifeOnImage;
		public StoryImageResource LifeOffImage;

		public StoryAudioResource BlockHitSound;
		public StoryAudioResource BlockDestroyedSound;
		public StoryAudioResource LostBallSound;
		public StoryAudioResource VictorySound;
		public StoryAudioResource DefeatSound;

		public StoryText ScoreLabel;
		public StoryGameElementSize PaddleSize = new StoryGameElementSize { Width = 2, Height = 0.5f };
		public StoryGameElementSize BlockSize = new StoryGameElementSize { Width = 1, Height = 1 };
		public int Lives = 3;
		public int ItemScore = 1;
		public bool ShowOnBoarding = false;

		public StoryValidationResult Validate()
		{
			var result = new StoryValidationResult();
			// One error covers three cases: a null array, an empty array, or any block whose base
			// image is empty.
			if (Blocks == null || Blocks.Length == 0 || Blocks.Any(block => block.BlockImageResource.IsEmpty))
				result.AddError(new StoryValidationError("Arkanoid Game: At least one block with an image is required!"));
			// All returns true on an empty sequence, so without this guard an empty block list
			// would also raise the destructible error.
			if (Blocks != null && Blocks.Length > 0 && Blocks.All(block => block.IsIndestructible))
				result.AddError(new StoryValidationError("Arkanoid Game: At least one block must be destructible!"));
			// A single error is raised whether the paddle image, the ball image or both are
			// missing.
			if (PaddleImage.IsEmpty || BallImage.IsEmpty)
				result.AddError(new StoryValidationError("Arkanoid Game: Paddle and ball images are required!"));
			if (Lives < 1)
				result.AddError(new StoryValidationError("Arkanoid Game: At least one life is required!"));
			return result;
		}

		public StoryGameType GameType { get { return StoryGameType.Arkanoid; } }

		public IGameParams GameParams
		{
			get
			{
				// Fields not assigned below keep the values GetDefault supplies.
				var gameParams = ArkanoidGameParams.GetDefault();
				gameParams.BlockList = Blocks.Select(block => block.GetBlockInfo()).ToList();
				gameParams.PaddleSprite = PaddleImage.ToAnimatedSprite();
				gameParams.BallSprite = BallImage.ToAnimatedSprite();
				// The optional images become null rather than a converted sprite, while paddle and
				// ball are always converted. Power-up uses a plain sprite and its back an animated
				// one.
				gameParams.PowerUpSprite = PowerUpImage.IsEmpty ? null : PowerUpImage.ToSprite();
				gameParams.BackPowerUpSprite = PowerUpBackImage.IsEmpty ? null : PowerUpBackImage.ToAnimatedSprite();
				gameParams.LifeOn = LifeOnImage.IsEmpty ? null : LifeOnImage.ToSprite();
				gameParams.LifeOff = LifeOffImage.IsEmpty ? null : LifeOffImage.ToSprite();
				// Sounds are converted even when empty, unlike AudioResources, which skips empty
				// ones.
				gameParams.BlockHitClip = BlockHitSound.ToAudioClip();
				gameParams.BlockDestroyedClip = BlockDestroyedSound.ToAudioClip();
				gameParams.LostBallClip = LostBallSound.ToAudioClip();
				gameParams.VictoryClip = VictorySound.ToAudioClip();
				gameParams.DefeatClip = DefeatSound.ToAudioClip();
				gameParams.ScoreAttributes = ScoreLabel.ToGameTextAttributes();
				gameParams.PaddleSize = PaddleSize.ToVector2();
				gameParams.BlockSize = BlockSize.ToVector2();
				gameParams.Lives = Lives;
				gameParams.ItemScore = ItemScore;
				gameParams.ShowOnBoarding = ShowOnBoarding;
				return gameParams;
			}
		}

		public IEnumerable<StoryImageResource> ImageResources
		{
			get
			{
				// Each block's base image is always yielded; its front layer and damaged image
				// only when set. For example, two blocks with one damaged image give three images,
				// followed by paddle and ball.
				foreach (var block in Blocks)
				{
					yield return block.BlockImageResource;
					if (!block.BlockFrontLayerResource.IsEmpty) yield return block.BlockFrontLayerResource;
					if (!block.DamagedImageResource.IsEmpty) yield return block.DamagedImageResource;
				}
				yield return PaddleImage;
				yield return BallImage;
				if (!PowerUpImage.IsEmpty) yield return PowerUpImage;
				if (!PowerUpBackImage.IsEmpty) yield return PowerUpBackImage;
				if (!LifeOnImage.IsEmpty) yield return LifeOnImage;
				if (!LifeOffImage.IsEmpty) yield return LifeOffImage;
			}
		}

		public IEnumerable<StoryAudioResource> AudioResources
		{
			get
			{
				// Only sounds that were set are listed, so a page with no sounds yields nothing.
				if (!BlockHitSound.IsEmpty) yield return BlockHitSound;
				if (!BlockDestroyedSound.IsEmpty) yield return BlockDestroyedSound;
				if (!LostBallSound.IsEmpty) yield return LostBallSound;
				if (!VictorySound.IsEmpty) yield return VictorySound;
				if (!DefeatSound.IsEmpty) yield return DefeatSound;
			}
		}

		public IEnumerable<StoryTextAttributes> TextsAttributes
		{
			get { yield return ScoreLabel.Attributes; }
		}

		/// <summary>
		/// Losing every ball plays the page again.
		/// </summary>
		public StoryAction OnGameLost
		{
			get { return StoryAction.ReloadPage; }
		}
	}
}

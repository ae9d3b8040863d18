/*
 * Describes a card-pair memory game as story data and converts it for play. Validate requires at
 * least two non-empty card images and a card back. GameParams starts from the MemGameParams
 * defaults and fills in sprites, clips, sizes and flags. ImageResources and AudioResources list
 * the resources to load. When the layer and power-up images are empty, the resource list skips
 * them and GameParams gives them as null, so the two agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StoryPlayer.MemoryGame;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	/// <summary>
	/// Card-pair game: one card image per pair, with the card's back, layers and the power-up art.
	/// </summary>
	[Serializable]
	public class StoryMemoryGame : IStoryGame, IStoryValidatable
	{
		public StoryImageResource[] CardImages;
		public StoryImageResource CardBackImage;
		public StoryImageResource CardBackLayerImage;
		public StoryImageResource CardFrontLayerImage;
		public StoryImageResource PowerUpImage;
		public StoryImageResource PowerUpBackImage;

		public StoryAudioResource MatchSound;
		public StoryAudioResource WrongSound;
		public StoryAudioResource TurnSound;
		public StoryAudioResource VictorySound;
		public StoryAudioResource PowerCollectedSound;

		public StoryGameElementSize CellSize = new StoryGameElementSize { Width = 150, Height = 150 };
		public StoryGameElementSize CellSpacing = new StoryGameElementSize { Width = 5, Height = 5 };
		public bool ShouldAnimateCardsFacingDown = true;
		public bool ShowOnBoarding = false;

		public StoryValidationResult Validate()
		{
			var result = new StoryValidationResult();
			// A null array, fewer than two images or any empty entry add a single shared error;
			// for example, three images with one empty one still fail.
			if (CardImages == null || CardImages.Length < 2 || CardImages.Any(image => image.IsEmpty))
				result.AddError(new StoryValidationError("Memory Game: At least two card images are required!"));
			// Neither GameParams nor ImageResources checks the back for emptiness, unlike the
			// layers below.
			if (CardBackImage.IsEmpty)
				result.AddError(new StoryValidationError("Memory Game: A card back image is required!"));
			return result;
		}

		public StoryGameType GameType { get { return StoryGameType.Memory; } }

		public IGameParams GameParams
		{
			get
			{
				// Fields not set below keep their default values.
				var gameParams = MemGameParams.GetDefault();
				gameParams.CardImages = CardImages.ToSpriteList();
				gameParams.CardBackSprite = CardBackImage.ToSprite();
				// The optional layers stay null when unassigned.
				gameParams.CardBackLayerSprite = CardBackLayerImage.IsEmpty ? null : CardBackLayerImage.ToSprite();
				gameParams.CardFrontLayerSprite = CardFrontLayerImage.IsEmpty ? null : CardFrontLayerImage.ToSprite();
				gameParams.PowerUpSprite = PowerUpImage.IsEmpty ? null : PowerUpImage.ToSprite();
				gameParams.PowerUpBackSprite = PowerUpBackImage.IsEmpty ? null : PowerUpBackImage.ToAnimatedSprite();
				// Sounds are converted even when empty; only AudioResources filters them out.
				gameParams.MatchClip = MatchSound.ToAudioClip();
				gameParams.WrongClip = WrongSound.ToAudioClip();
				gameParams.TurnClip = TurnSound.ToAudioClip();
				gameParams.VictoryClip = VictorySound.ToAudioClip();
				gameParams.PowerCollectedSound = PowerCollectedSound.ToAudioClip();
				// With the field defaults, cells are 150 by 150 with 5 between them.
				gameParams.CellSize = CellSize.ToVector2();
				gameParams.CellSpacing = CellSpacing.ToVector2();
				gameParams.ShouldAnimateCardsFacingDown = ShouldAnimateCardsFacingDown;
				gameParams.ShowOnBoarding = ShowOnBoarding;
				return gameParams;
			}
		}

		public IEnumerable<StoryImageResource> ImageResources
		{
			get
			{
				// Card images come first in array order, then the back, then only the optional
				// images that are assigned.
				foreach (var image in CardImages)
					yield return image;
				yield return CardBackImage;
				if (!CardBackLayerImage.IsEmpty) yield return CardBackLayerImage;
				if (!CardFrontLayerImage.IsEmpty) yield return CardFrontLayerImage;
				if (!PowerUpImage.IsEmpty) yield return PowerUpImage;
				if (!PowerUpBackImage.IsEmpty) yield return PowerUpBackImage;
			}
		}

		public IEnumerable<StoryAudioResource> AudioResources
		{
			get
			{
				if (!MatchSound.IsEmpty) yield return MatchSound;
				if (!WrongSound.IsEmpty) yield return WrongSound;
				if (!TurnSound.IsEmpty) yield return TurnSound;
				if (!VictorySound.IsEmpty) yield return VictorySound;
				if (!PowerCollectedSound.IsEmpty) yield return PowerCollectedSound;
			}
		}

		public IEnumerable<StoryTextAttributes> TextsAttributes
		{
			// The game has no texts of its own, so the sequence is empty.
			get { yield break; }
		}

		/// <summary>
		/// The memory game cannot be lost.
		/// </summary>
		public StoryAction OnGameLost
		{
			get { return StoryAction.None; }
		}
	}
}

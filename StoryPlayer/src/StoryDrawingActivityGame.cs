/*
 * Holds the settings of a coloring activity as a serializable story game: the coloring page,
 * palette, tool icons, tool sizes, spacing and sounds. Validate checks these fields and gathers
 * every broken rule into one result instead of stopping at the first. GameParams copies them onto
 * the object from DAGameParams.GetDefault, turning images into sprites, audio into clips and sizes
 * into vectors. The resource enumerations yield only non-empty assets, and only the coloring page
 * is offered for pre-processing.
 */
using System;
using System.Collections.Generic;
using StoryPlayer.DrawingActivity;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	[Serializable]
	public class StoryDrawingActivityGame : IStoryGame, IStoryValidatable, IStoryPagePreProcessor
	{
		public StoryImageResource ColoringPage;

		public List<Color32> ColorPalette;
		public Color32 SelectedButtonColor;
		public StoryImageResource RubberIcon;
		public StoryImageResource BucketIcon;

		/// <summary>
		/// Both tool sizes start at 90 by 90, which passes Validate; the StoryGameElementSize
		/// default of 10 by 10 would not.
		/// </summary>
		public StoryGameElementSize BucketToolSize = new StoryGameElementSize { Width = 90, Height = 90 };
		public StoryGameElementSize RubberToolSize = new StoryGameElementSize { Width = 90, Height = 90 };

		public float ToolsHorizontalSpacing = 30;

		public StoryAudioResource PaintBucketSound;
		public StoryAudioResource EraseSound;
		public StoryAudioResource ChooseColorSound;
		public StoryAudioResource MixColorSound;

		public StoryValidationResult Validate()
		{
			var validationResult = new StoryValidationResult();

			// An empty palette also fails the count check below, so it produces two errors.
			if (ColorPalette.Count == 0)
				validationResult.AddError(new StoryValidationError("Drawing Activity: At leat one color must assigned to the color palette!"));

			if (RubberIcon.IsEmpty)
				validationResult.AddError(new StoryValidationError("Drawing Activity: Assign an icon to for the Rubber button!"));

			if (BucketIcon.IsEmpty)
				validationResult.AddError(new StoryValidationError("Drawing Activity: Assign an icon to for the Bucket button!"));

			if (ColorPalette.Count < 2)
				validationResult.AddError(new StoryValidationError("Drawing Activity: Assign at least two colors to the palette!"));

			// Sizes must exceed 10 on both axes, so a width of exactly 10 is rejected.
			if (BucketToolSize.Width <= 10 || BucketToolSize.Height <= 10)
				validationResult.AddError(new StoryValidationError("Drawing Activity: Assign a valid tool size for BucketToolSize"));

			if (RubberToolSize.Width <= 10 || RubberToolSize.Height <= 10)
				validationResult.AddError(new StoryValidationError("Drawing Activity: Assign a valid tool size for RubberToolSize"));

			if (ToolsHorizontalSpacing < 0)
				validationResult.AddError(new StoryValidationError("Drawing Activity: Spacing between tools cannot be smaller than zero"));

			return validationResult;
		}

		public StoryGameType GameType => StoryGameType.DrawingActivity;

		public IGameParams GameParams
		{
			get
			{
				var result = DAGameParams.GetDefault();

				// An empty coloring page is passed on as null, whereas the icons are read without
				// this check; Validate reports empty icons.
				result.ColoringPage = ColoringPage.IsEmpty ? null : ColoringPage.MainSprite;
				// The same list instance is handed over, so later edits to the palette show up in
				// the parameters.
				result.ColorPalette = ColorPalette;
				result.SelectedButtonColor = SelectedButtonColor;
				result.RubberIcon = RubberIcon.MainSprite;
				result.BucketIcon = BucketIcon.MainSprite;
				result.PaintBucketSound = PaintBucketSound.ToAudioClip();
				result.EraseSound = EraseSound.ToAudioClip();
				result.ChooseColorSound = ChooseColorSound.ToAudioClip();
				result.MixColorSound = MixColorSound.ToAudioClip();
				result.BucketToolSize = BucketToolSize.ToVector2();
				result.RubberToolSize = RubberToolSize.ToVector2();

				result.ToolsHorizontalSpacing = ToolsHorizontalSpacing;

				return result;
			}
		}

		public IEnumerable<StoryImageResource> PreProcessedImageResources
		{
			get
			{
				// Only the coloring page goes through page pre-processing; the tool icons appear
				// in ImageResources alone.
				if (!ColoringPage.IsEmpty)
					yield return ColoringPage;
			}
		}
		
		public IEnumerable<StoryImageResource> ImageResources
		{
			get
			{
				if (!ColoringPage.IsEmpty)
					yield return ColoringPage;
				if (!RubberIcon.IsEmpty)
					yield return RubberIcon;
				if (!BucketIcon.IsEmpty)
					yield return BucketIcon;
			}
		}

		public IEnumerable<StoryAudioResource> AudioResources
		{
			get
			{
				if (!PaintBucketSound.IsEmpty)
					yield return PaintBucketSound;
				if (!EraseSound.IsEmpty)
					yield return EraseSound;
				if (!ChooseColorSound.IsEmpty)
					yield return ChooseColorSound;
				if (!MixColorSound.IsEmpty)
					yield return MixColorSound;
			}
		}

		/// <summary>
		/// The activity shows no text, so nothing is yielded.
		/// </summary>
		public IEnumerable<StoryTextAttributes> TextsAttributes
		{
			get { yield break; }
		}
		
		/// <summary>
		/// Losing triggers no story action.
		/// </summary>
		public StoryAction OnGameLost => StoryAction.None;
	}
}

/*
 * Extension methods that turn loaded story resources and layout data into the Unity and game types
 * the player renders with, reading from the resource fields that the load operations fill in.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	public static class StoryConversionExtensions
	{
		public static AnimatedSprite ToAnimatedSprite(this StoryImageResource imageResource)
		{
			// A missing sprite array gives a null list rather than an empty one, and a resource
			// with no Animation gets a Delay of 0.
			var result = new AnimatedSprite();
			result.SpriteList = imageResource.Sprites != null ? imageResource.Sprites.ToList() : null;
			// Divides by 1000, so an animation Delay of 250 becomes 0.25.
			result.Delay = imageResource.Animation != null ? imageResource.Animation.Delay / 1000f : 0;
			return result;
		}

		public static List<Sprite> ToSpriteList(this StoryImageResource[] imageResources) => imageResources.Map(imageResource => imageResource.ToSprite()).ToList();

		public static Sprite ToSprite(this StoryImageResource imageResource) => imageResource.MainSprite;

		public static AudioClip ToAudioClip(this StoryAudioResource audioResource) => audioResource.Clip;

		public static GameTextAttributes ToGameTextAttributes(this StoryTextAttributes textAttributes) => new GameTextAttributes {
			TextFont = textAttributes.Font.FontAsset,
			FontSize = textAttributes.FontSize,
			BestFitMinSize = textAttributes.MinSize,
			BestFitMaxSize = textAttributes.MaxSize,
			TextColor = textAttributes.Color.Color
		};

		public static GameTextAttributes ToGameTextAttributes(this StoryText text)
		{
			// Starts from the attribute conversion and adds only the text string as DefaultText.
			var result = text.Attributes.ToGameTextAttributes();
			result.DefaultText = text.String;
			return result;
		}

		public static Vector2 ToVector2(this StoryGameElementSize size) => new Vector2(size.Width, size.Height);

		public static Vector2 ToVector2(this StoryGameElementVector vector) => new Vector2(vector.x, vector.y);
	}
}

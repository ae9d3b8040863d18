/*
 * Fetches story resources by URL through callbacks. Sounds and images can be preloaded or loaded;
 * images load as a sprite, as a texture, or as several sprites named inside one texture. Every
 * method reports success through one callback and failure through another that takes a message
 * string.
 */
using System;
using UnityEngine;

namespace StoryPlayer
{
	public interface IStoryPlayerResourceFetcher
	{
		void PreloadSound (string url, Action onSuccess, Action<String> onError);

		void PreloadImage (string url, Action onSuccess, Action<String> onError);

		void LoadSound (
			string url,
			string assetName,
			string objectNameInsideAsset,
			Action<AudioClip> onSuccess,
			Action<String> onError);

		void LoadImageAsSprite (
			string url,
			string assetName,
			string objectNameInsideAsset,
			Action<Sprite> onSuccess,
			Action<String> onError);

		void LoadImageAsTexture (
			string url,
			string assetName,
			Action<Texture2D> onSuccess,
			Action<String> onError);

		 void LoadImagesAsSprites (
			string url,
			string assetName,
			string[] spriteNamesInsideTexture,
			Action<Sprite[]> onSuccess,
			Action<String> onError);
	}
}

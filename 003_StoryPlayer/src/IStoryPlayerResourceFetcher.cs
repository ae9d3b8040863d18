using System;
using UnityEngine;

namespace StoryPlayer
{
	/// <summary>
	/// Loads sounds and images from a URL; each call reports back through exactly one of the
	/// success or failure actions, the failure one with a message.
	/// </summary>
	public interface IStoryPlayerResourceFetcher
	{
		void PreloadSound (string url, Action OnSucess, Action<String> OnFailure);

		void PreloadImage (string url, Action OnSucess, Action<String> OnFailure);

		void LoadSound (
			string url,
			string assetName,
			string objectNameInsideAsset,
			Action<AudioClip> OnSucess,
			Action<String> OnFailure);

		void LoadImageAsSprite (
			string url,
			string assetName,
			string objectNameInsideAsset,
			Action<Sprite> OnSucess,
			Action<String> OnFailure);

		void LoadImageAsTexture (
			string url,
			string assetName,
			Action<Texture2D> OnSucess,
			Action<String> OnFailure);

		 /// <summary>
		 /// Loads several named sprites cut from one texture in one call.
		 /// </summary>
		 void LoadImagesAsSprites (
			string url,
			string assetName,
			string[] spriteNamesInsideTexture,
			Action<Sprite[]> OnSucess,
			Action<String> OnFailure);
	}
}

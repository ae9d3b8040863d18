/*
 * Loads or preloads one image resource through the shared resource fetcher and exposes the
 * progress as a yield instruction. The constructor starts the work, and the fetcher's callbacks
 * later set Success and Finished. On success the resource's Sprites are filled in, either directly
 * as fetched sprites or by slicing a fetched texture into a grid. Every failure path reports to
 * the current play context's event handler before it marks the operation finished.
 */
using StoryPlayer;
using System;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	public class StoryImageResourceLoadOperation : CustomYieldInstruction, StoryResourceLoadOperation
	{
		public bool Success { get; private set; }
		public bool Finished { get; private set; }
		public string URL { get; private set; }
		public StoryResource Resource { get; private set; }

		/// <summary>
		/// Coroutines yielding on this keep waiting until a success or error callback sets
		/// Finished.
		/// </summary>
		public override bool keepWaiting => !Finished;

		public StoryImageResourceLoadOperation(StoryImageResource resource, bool preload = false)
		{
			URL = resource.URL;
			Finished = false;
			Resource = resource;
			// Preloading only asks the fetcher to fetch the image, so the resource's Sprites stay
			// unset on that path.
			if (preload)
			{
				PreloadResource(resource);
			}
			else
			{
				LoadResource(resource);
			}
		}

		void LoadResource(StoryImageResource resource)
		{
			StoryPlayerLogger.LogDebug($"Loading image {resource}");

			// The three branches are chosen by resource type. Presliced sheets arrive as several
			// named sprites, other sheets arrive as one texture that is sliced here, and plain
			// images arrive as a single sprite.
			if (resource.IsSpritesheet)
			{
				if (resource.SpriteSheetType == StorySpriteSheetType.Presliced)
				{
					var resourceFetcher = StoryPlayerResourceFetcherProvider.ResourceFetcher;

					resourceFetcher.LoadImagesAsSprites(resource.URL, resource.AssetName, resource.InnerSpriteNames,
						onSuccess: (sprites) =>
						{
							resource.Sprites = sprites;
							Success = true;
							Finished = true;
							StoryPlayerLogger.LogDebug($"Finished loading images for {resource}");
						},

						onError: (reason) => { OnImageFailedToLoad(resource, reason); });
				}
				else
				{
					var resourceFetcher = StoryPlayerResourceFetcherProvider.ResourceFetcher;

					resourceFetcher.LoadImageAsTexture(resource.URL, resource.AssetName,
						onSuccess: (texture) =>
						{
							resource.Sprites = StoryImageResourceSpriteCreator.CreateSpritesForSpritesheetImageResource(resource, texture);
							Success = true;
							Finished = true;
							StoryPlayerLogger.LogDebug($"Finished loading image {resource}");
						},

						onError: (reason) => { OnImageFailedToLoad(resource, reason); });
				}
			}
			else
			{
				var resourceFetcher = StoryPlayerResourceFetcherProvider.ResourceFetcher;

				resourceFetcher.LoadImageAsSprite(resource.URL, resource.AssetName, resource.ObjectName,
					onSuccess: (sprite) =>
				{
					// A plain image is still stored as a one-element array, so code that reads
					// Sprites handles single images and sheets in the same way.
					resource.Sprites = new[] {sprite};
					Success = true;
					Finished = true;
					StoryPlayerLogger.LogDebug($"Finished loading image {resource}");
				},

				onError: (reason) => { OnImageFailedToLoad(resource, reason); });
			}
		}

		/// <summary>
		/// Shared by all three load branches. The event handler is notified first, then the failure
		/// is logged, and only then is the operation marked finished with Success false.
		/// </summary>
		void OnImageFailedToLoad(StoryImageResource resource, string reason)
		{
			StoryPlayContext.Current.EventHandler.OnResourceFailedToLoad(resource.URL, reason);
			StoryPlayerLogger.LogError($"Failed to load {resource.ObjectName} from {resource.URL}");
			Success = false;
			Finished = true;
		}

		void PreloadResource(StoryImageResource resource)
		{
			var resourceFetcher = StoryPlayerResourceFetcherProvider.ResourceFetcher;

			resourceFetcher.PreloadImage(resource.URL, 
				onSuccess: () =>
				{
					Success = true;
					Finished = true;
					StoryPlayerLogger.LogDebug($"Finished preloading image {resource}");
				},

				onError: (reason) =>
				{
					StoryPlayContext.Current.EventHandler.OnResourceFailedToLoad(resource.URL, reason);
					StoryPlayerLogger.LogError($"Failed to preload image {resource}");
					Success = false;
					Finished = true;
				});
		}
	}

	/// <summary>
	/// Slices a sheet texture into equal cells, row by row from the top-left.
	/// </summary>
	public class StoryImageResourceSpriteCreator
	{
		public static Sprite[] CreateSpritesForSpritesheetImageResource(StoryImageResource resource, Texture2D texture)
		{
			// Clamp wrapping is set on the texture before any sprites are created from it.
			texture.wrapMode = TextureWrapMode.Clamp;
			var sliceAttributes = resource.Slice;
			var spriteList = new System.Collections.Generic.List<Sprite>();
			var currentIndex = 0;
			// For example, a 256x128 texture with 64x64 cells gives 4 columns and an initialYPos
			// of 64, because Unity texture coordinates start at the bottom-left.
			var numberOfColumns = texture.width / sliceAttributes.SingleImageWidth;
			var initialYPos = texture.height - sliceAttributes.SingleImageHeight;

			while (currentIndex < sliceAttributes.NumberOfImages)
			{
				// Continuing that example, index 5 is in row 1 and gives xPos 64 and yPos 0. Only
				// NumberOfImages cells are taken, even when the grid holds more.
				var row = currentIndex / numberOfColumns;
				var xPos = (currentIndex % numberOfColumns) * sliceAttributes.SingleImageWidth;
				var yPos = initialYPos - (row * sliceAttributes.SingleImageHeight);

				// Each sprite has a centred pivot, 100 pixels per unit and a full-rect mesh.
				var sprite = Sprite.Create(texture,
					new Rect(xPos, yPos, sliceAttributes.SingleImageWidth, sliceAttributes.SingleImageHeight),
					new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
				spriteList.Add(sprite);
				++currentIndex;
			}
			return spriteList.ToArray();
		}
	}
}

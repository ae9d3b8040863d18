/*
 * Loads or preloads one image resource through the shared resource fetcher and reports completion
 * as a CustomYieldInstruction. A full load turns the returned texture into sprites, one per frame
 * for a spritesheet, and stores them on the resource before it marks itself finished. A preload
 * only records whether the fetch succeeded.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace PeldaNor.StoryPlayer
{
	public class StoryImageResourceLoadOperation : CustomYieldInstruction , StoryResourceLoadOperation
	{
		public bool Success { get; private set; }
		public bool Finished { get; private set; }
		public string URL { get; private set; }

		public override bool keepWaiting
		{
			get
			{
				return !Finished;
			}
		}

		public StoryImageResourceLoadOperation (StoryImageResource resource, bool preload = false)
		{
			// URL is captured before the request starts, so a collection operation can log it even
			// when the fetch fails.
			URL = resource.URL;
			Finished = false;

			if (preload)
				PreloadResource (resource);
			else
				LoadResource (resource);
		}
			
		void LoadResource (StoryImageResource resource)
		{
			StoryPlayerLogger.LogDebug("Loading image " + resource);

			StoryPlayerResourceFetcherProvider.ResourceFetcher
				.LoadImage
				(GetImageResourceAbsoluteURL (resource), (Texture2D texture) => {
					// Sprites are assigned before Finished is set, so code resuming after the wait
					// finds them already in place.
					resource.Sprites = StoryImageResourceSpriteCreator.CreateSpritesForResource(resource, texture);
					Success = true;
					Finished = true;
					StoryPlayerLogger.LogDebug("Finished loading image " + resource);
				},
				() => {
					StoryPlayerLogger.LogError("Failed to load image " + resource);
					Success = false;
					Finished = true;
				});
		}

		void PreloadResource (StoryImageResource resource) 
		{
			StoryPlayerResourceFetcherProvider.ResourceFetcher
				.PreloadImage (GetImageResourceAbsoluteURL (resource), () => {
					Success = true;
					Finished = true;
					StoryPlayerLogger.LogDebug ("Finished preloading image " + resource);
				},
				() => {
					StoryPlayerLogger.LogError ("Failed to preload image " + resource);
					Success = false;
					Finished = true;
				});
		}

		string GetImageResourceAbsoluteURL(StoryImageResource resource)
		{
			return resource.URL;
		}
	}
}

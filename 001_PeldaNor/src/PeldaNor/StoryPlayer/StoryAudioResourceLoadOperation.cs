/*
 * Loads or preloads one audio resource through the shared resource fetcher and reports the outcome
 * as a CustomYieldInstruction, so a coroutine can yield on it until a fetcher callback marks it
 * finished. The constructor starts the request at once. A full load stores the returned clip on
 * the resource, while a preload only records success.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace PeldaNor.StoryPlayer
{
	public class StoryAudioResourceLoadOperation : CustomYieldInstruction , StoryResourceLoadOperation
	{
		public bool Success { get; private set; }
		public bool Finished { get; private set; }
		public string URL { get; private set; }

		/// <summary>
		/// Unity polls this while a coroutine yields the operation, and it stays true until the
		/// success or failure callback sets Finished.
		/// </summary>
		public override bool keepWaiting
		{
			get
			{
				return !Finished;
			}
		}
		
		public StoryAudioResourceLoadOperation (StoryAudioResource resource, bool preload = false)
		{
			if (preload)
				preloadResource (resource);
			else
				loadResource (resource);
		}

		void loadResource (StoryAudioResource resource)
		{
			StoryPlayerLogger.LogDebug("Loading audio " + resource);

			URL = resource.URL;

			StoryPlayerResourceFetcherProvider.ResourceFetcher
				.LoadSound
				(GetAudioResourceAbsoluteURL(resource), (AudioClip clip) => {
					// The clip is attached before Finished is raised, so code resuming after the
					// wait can already read it.
					resource.Clip = clip;
					Success = true;
					Finished = true;
				},
				() => {
					StoryPlayerLogger.LogError("Failed to load audio " + resource);
					Success = false;
					Finished = true;
				});
		}

		void preloadResource(StoryAudioResource resource) 
		{
			StoryPlayerLogger.LogDebug ("Preloading audio " + resource);

			StoryPlayerResourceFetcherProvider.ResourceFetcher
				.PreloadSound (GetAudioResourceAbsoluteURL (resource), () => {
					Success = true;
					Finished = true;
				},
				() => {
					StoryPlayerLogger.LogError ("Failed to preload audio " + resource);
					Success = false;
					Finished = true;
				});
		}

		string GetAudioResourceAbsoluteURL(StoryAudioResource resource)
		{
			return resource.URL;
		}
	}
}

/*
 * Wraps one fetcher request for an audio resource as a Unity yield instruction, so a coroutine can
 * wait until the fetcher's success or error callback sets Finished. The constructor starts either
 * a full load, which stores the clip on the resource, or a preload, and both paths report failures
 * to the current play context's event handler.
 */
using System;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	/// <summary>
	/// Finished is set on failure too, so a coroutine yielding on this never hangs. Callers check
	/// Success afterwards.
	/// </summary>
	public class StoryAudioResourceLoadOperation : CustomYieldInstruction, StoryResourceLoadOperation
	{
		public bool Success { get; private set; }
		public bool Finished { get; private set; }
		public string URL { get; private set; }
		public StoryResource Resource { get; private set; }

		/// <summary>
		/// Unity polls this each frame, and waiting ends only after a fetcher callback has run.
		/// </summary>
		public override bool keepWaiting => !Finished;

		public StoryAudioResourceLoadOperation(StoryAudioResource resource, bool preload = false)
		{
			Resource = resource;
			// The preload path only warms the fetcher: resource.Clip and URL stay unset.
			if (preload)
			{
				preloadResource(resource);
			}
			else
			{
				loadResource(resource);
			}
		}

		void loadResource(StoryAudioResource resource)
		{
			StoryPlayerLogger.LogDebug($"Loading audio {resource}");

			// Set before the request starts, so it can be read while the load is pending.
			URL = resource.URL;
			var resourceFetcher = StoryPlayerResourceFetcherProvider.ResourceFetcher;
			resourceFetcher.LoadSound(resource.URL, resource.AssetName, resource.ObjectName,
				onSuccess: (clip) =>
				{
					resource.Clip = clip;
					// Success is written before Finished, so it is already final when keepWaiting
					// turns false.
					Success = true;
					Finished = true;
				},
				
				onError: (reason) =>
				{
					// The failure is reported with the resource URL before Finished releases any
					// waiter.
					StoryPlayContext.Current.EventHandler.OnResourceFailedToLoad(resource.URL, reason);
					StoryPlayerLogger.LogError($"Failed to load audio {resource}");
					Success = false;
					Finished = true;
				});
		}

		void preloadResource(StoryAudioResource resource)
		{
			StoryPlayerLogger.LogDebug($"Preloading audio {resource}");
			var resourceFetcher = StoryPlayerResourceFetcherProvider.ResourceFetcher;

			resourceFetcher.PreloadSound(resource.URL,
				onSuccess: () =>
				{
					Success = true;
					Finished = true;
				},
				
				onError: (reason) =>
				{
					StoryPlayContext.Current.EventHandler.OnResourceFailedToLoad(resource.URL, reason);
					StoryPlayerLogger.LogError($"Failed to preload audio {resource}");
					Success = false;
					Finished = true;
				});
		}
	}
}

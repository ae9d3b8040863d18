/*
 * Resolves a font resource synchronously from the shared font cache by its type, so the operation
 * is already finished when its constructor returns and never makes a coroutine wait.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace PeldaNor.StoryPlayer
{
	public class StoryFontResourceLoadOperation : CustomYieldInstruction , StoryResourceLoadOperation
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

		public StoryFontResourceLoadOperation (StoryFontResource resource, StorySharedFontCache fontCache)
		{
			loadResource (resource, fontCache);
		}

		void loadResource (StoryFontResource resource, StorySharedFontCache fontCache)
		{
			StoryPlayerLogger.LogDebug("Loading font " + resource);

			resource.FontAsset = fontCache.GetFontAsset (resource.Type);

			// Success only shows whether the cache returned an asset. A null result still finishes
			// the operation.
			Success = resource.FontAsset != null;
			Finished = true;;
		}
	}
}

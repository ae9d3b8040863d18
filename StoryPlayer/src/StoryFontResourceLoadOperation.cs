/*
 * Resolves a font resource from a shared font cache synchronously, so the operation is already
 * finished when its constructor returns and yielding on it does not wait.
 */
using System;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	public class StoryFontResourceLoadOperation : CustomYieldInstruction, StoryResourceLoadOperation
	{
		public bool Success { get; private set; }
		public bool Finished { get; private set; }
		public string URL { get; private set; }
		public StoryResource Resource { get; private set; }

		public override bool keepWaiting => !Finished;

		public StoryFontResourceLoadOperation(StoryFontResource resource, StorySharedFontCache fontCache)
		{
			Resource = null;
			loadResource(resource, fontCache);
		}

		void loadResource(StoryFontResource resource, StorySharedFontCache fontCache)
		{
			StoryPlayerLogger.LogDebug($"Loading font {resource}");

			resource.FontAsset = fontCache.GetFontAsset(resource.Type);
			// Success depends only on whether the cache returned a font asset for the resource's
			// Type.
			Success = resource.FontAsset != null;
			Finished = true;
		}
	}
}

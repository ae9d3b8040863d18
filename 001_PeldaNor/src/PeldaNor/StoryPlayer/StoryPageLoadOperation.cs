/*
 * Starts loading everything a page needs by collecting its image, audio and font resources into
 * one collection load operation. The preload flag affects only images and audio.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace PeldaNor.StoryPlayer
{
	public class StoryPageLoadOperation : StoryResourceCollectionLoadOperation
	{
		public StoryPageLoadOperation (StoryPage page, StorySharedFontCache FontCache, bool preload = false)
			: base(StoryPageResourceCollector.CollectImageResourcesFromPage (page),
				StoryPageResourceCollector.CollectAudioResourcesFromPage (page),
				StoryPageResourceCollector.CollectFontResourcesFromPage (page),
				FontCache,
				preload)
		{
		}
	}
}

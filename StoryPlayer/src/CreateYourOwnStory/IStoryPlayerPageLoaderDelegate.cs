/*
 * Lets a delegate supply its own load or preload operation for a page, given the shared font cache
 * that page load operations take.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer.CreateYourOwnStory
{
    public interface IStoryPlayerPageLoaderDelegate
    {

		bool UseCustomPageLoadOperation (StoryPage page, StorySharedFontCache fontCache, out StoryPageLoadOperation customLoadOperation);
		bool UseCustomPagePreloadOperation (StoryPage page, StorySharedFontCache fontCache, out StoryPageLoadOperation customLoadOperation);
    }
}

/*
 * Lets a delegate name which resources of a page should be unloaded.
 */
using System.Collections.Generic;
using PeldaNor.StoryPlayer;

namespace StoryPlayer.CreateYourOwnStory
{
	public interface IStoryPlayerPageUnloaderDelegate
    {

		IEnumerable<StoryResource> GetPageResourcesToUnload(StoryPage page);
    }
}

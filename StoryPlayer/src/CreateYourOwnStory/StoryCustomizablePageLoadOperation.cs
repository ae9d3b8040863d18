/*
 * Builds a page load operation from the page's image, audio and font resources, adding its
 * customization images: the preload set when preload is true, otherwise the load set.
 */
using System.Linq;
using PeldaNor.StoryPlayer;

namespace StoryPlayer.CreateYourOwnStory
{
	public class StoryCustomizablePageLoadOperation : StoryPageLoadOperation
	{
		public StoryCustomizablePageLoadOperation (StoryPage page, StorySharedFontCache FontCache, bool preload = false) : base(
			StoryPageUtils.GetImageResources(page).Concat(preload ? page.GetImageCustomizationResourcesToPreload() : page.GetImageCustomizationResourcesToLoad()).ToArray(),
			StoryPageUtils.GetAudioResources(page).ToArray(),
			StoryPageUtils.GetFontResources(page).ToArray(),
			FontCache,
			preload
			)
		{
		}
	}
}

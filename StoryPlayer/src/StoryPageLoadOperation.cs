/*
 * Builds a resource collection load for a single page by gathering that page's image, audio and
 * font resources and passing them to the shared collection base with the font cache and preload
 * flag.
 */
using System.Linq;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	public class StoryPageLoadOperation : StoryResourceCollectionLoadOperation
	{
		public StoryPageLoadOperation(StoryPage page, StorySharedFontCache FontCache, bool preload = false) : base(
			StoryPageUtils.GetImageResources(page).ToArray(),
			StoryPageUtils.GetAudioResources(page).ToArray(),
			StoryPageUtils.GetFontResources(page).ToArray(), 
			FontCache,
			preload
		)
		{
		}

		/// <summary>
		/// Lets subclasses pass resource arrays directly and skip the page lookup.
		/// </summary>
		protected StoryPageLoadOperation(StoryImageResource[] images, StoryAudioResource[] sounds, StoryFontResource[] fonts, StorySharedFontCache FontCache, bool preload = false) : base(images, sounds, fonts, FontCache, preload)
		{
		}
	}
}

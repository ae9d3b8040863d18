/*
 * Turns a page's lazily enumerated image, audio and font resources into arrays. Empty or invalid
 * entries have already been filtered out by the page extension methods.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace PeldaNor.StoryPlayer
{
	public class StoryPageResourceCollector 
	{
				
		public static StoryImageResource[] CollectImageResourcesFromPage(StoryPage page)
		{
			return page.GetImageResources().ToArray();
		}

		
		public static StoryAudioResource[] CollectAudioResourcesFromPage(StoryPage page)
		{
			return page.GetAudioResources ().ToArray ();
		}

		
		
		public static StoryFontResource[] CollectFontResourcesFromPage(StoryPage page)
		{
			return page.GetFontResources ().ToArray ();
		}
	}
}

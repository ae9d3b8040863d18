/*
 * Extension methods that enumerate the resources and texts of a page, skipping entries that are
 * empty or, for fonts, not valid. All of them are lazy iterators, so the page is walked again on
 * each enumeration and nothing is cached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PeldaNor.StoryPlayer;

namespace PeldaNor.StoryPlayer
{
	public static class StoryPageUtils 
	{
		/// <summary>
		/// Yields images first, then audio. Fonts are not included.
		/// </summary>
		public static IEnumerable<StoryResource> GetAllResources(this StoryPage page)
		{
			IEnumerable<StoryImageResource> images = page.GetImageResources ();

			foreach (StoryImageResource image in images)
				yield return image;

			IEnumerable<StoryAudioResource> sounds = page.GetAudioResources ();

			foreach (StoryAudioResource sound in sounds)
				yield return sound;
		}

		/// <summary>
		/// The page background image comes first, followed by each element's images in element
		/// order.
		/// </summary>
		public static IEnumerable<StoryImageResource> GetImageResources(this StoryPage page)
		{
			if (page.BackgroundImage.IsEmpty == false)
				yield return page.BackgroundImage;

			foreach (StoryElement element in page.Elements)
				foreach (StoryImageResource imageResource in element.GetImageResources ())
					if (imageResource.IsEmpty == false)
						yield return imageResource;
		}

		public static IEnumerable<StoryAudioResource> GetAudioResources(this StoryPage page)
		{
			if (page.BackgroundMusic.IsEmpty == false)
				yield return page.BackgroundMusic;
			
			foreach (StoryElement element in page.Elements)
				foreach (StoryAudioResource res in element.GetAudioResources ())
					if (res.IsEmpty == false)
						yield return res;
		}

		/// <summary>
		/// Fonts are filtered by IsValid rather than IsEmpty, and a page has no background font to
		/// add.
		/// </summary>
		public static IEnumerable<StoryFontResource> GetFontResources(this StoryPage page)
		{
			foreach (StoryElement element in page.Elements)
				foreach (StoryFontResource fontResource in element.GetFontResources ())
					if (fontResource.IsValid)
						yield return fontResource;
		}
		
		public static IEnumerable<StoryText> GetTexts(this StoryPage page)
		{
			foreach (StoryElement element in page.Elements)
				if (!element.Text.IsEmpty)
					yield return element.Text;
		}
	}
}

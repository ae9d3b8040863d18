/*
 * Prefixes the story base URL onto every relative resource URL the story enumerates. It logs
 * resources whose URL is neither relative nor a valid absolute URL.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PeldaNor.StoryPlayer;

namespace PeldaNor.StoryPlayer
{
	//Appends the story base url to resources that have a relative url
	public class StoryResourceURLResolver : MonoBehaviour 
	{
		public static void ResolveResourceURLs(string baseURL, Story story)
		{
			IEnumerable<StoryResource> allResources = story.GetAllResources();

			foreach (StoryResource resource in allResources)
				ResolveResourceURL (baseURL, resource);
		}

		static void ResolveResourceURL(string storyBaseURL, StoryResource resource)
		{
			if (resource.IsEmpty)
				return;

			// This is plain concatenation, so the base must end with its own separator:
			// "stories/one/" plus "bg.png" gives "stories/one/bg.png".
			if (StoryResourceUtils.IsRelativeResourceURL (resource.URL))
				resource.URL = storyBaseURL + resource.URL;
			
			else if (StoryResourceUtils.IsValidResourceAbsoluteURL (resource.URL) == false)
				StoryPlayerLogger.LogError("Found image resource with invalid URL " + resource);
		}
	}
}

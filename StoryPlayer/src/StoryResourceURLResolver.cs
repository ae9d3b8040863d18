/*
 * Rewrites a story's relative resource URLs in place into absolute ones under a base URL and a
 * per-platform folder. Absolute http, https and file URLs are kept, and anything else is logged as
 * an error and left unchanged.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
    /// <summary>
    /// Utility class to resolve relative media assets URL's to absolute URL's.
    /// </summary>
    public class StoryResourceURLResolver : MonoBehaviour
    {

        public static void ResolveResourceURLs(string baseURL, Story story)
        {
            // Stories exported for player version 1.0.11 or later get their GUID placed in front
            // of each relative file name.
            string prepend = ShouldPrependStoryGUIDToURLs(story) ? story.GUID : "";

            // Create-your-own stories also include their customizable resources.
            var resources = story.Type == StoryType.CreateYourOwn ? CreateYourOwnStory.StoryCustomizationExtensions.GetAllResourcesInlcudingCustomizable(story) : StoryUtilExtensions.GetAllResources(story);
            
            foreach (var resource in resources)
            {
                ResolveResourceURL(baseURL, resource, prepend); 
            }
        }

        private static void ResolveResourceURL(string storyBaseURL, StoryResource resource, string urlPrepend)
        {
            if (resource.IsEmpty)
            {
                return;
            }

            if (StoryResourceUtils.IsRelativeResourceURL(resource.URL))
            {
                // Removes every slash from the resource path; e.g. GUID abc and /Images/Cat.png
                // give /abcImagesCat.png, which is then lowercased and appended as
                // base/ios/abcimagescat.png.
                var relativeURL = "/" + urlPrepend + resource.URL.Replace("/", "");

                // Any platform other than Android and WebGL, including the editor, uses the ios
                // folder.
                string platformPath = "/ios";

                if(Application.platform == RuntimePlatform.Android)
                {
                    platformPath = "/android";
                }
                else if(Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    platformPath = "/webgl";
                }

                
                // Only the part after the base URL is lowercased.
                resource.URL = storyBaseURL + platformPath + relativeURL.ToLower();
                return;
            }

            if (StoryResourceUtils.IsValidResourceAbsoluteURL(resource.URL))
            {
                return;
            }

            StoryPlayerLogger.LogError("Found image resource with invalid URL " + resource);
        }

        private static bool ShouldPrependStoryGUIDToURLs(Story story)
        {
            return story.WasExportedForPlayerVersionEqualOrGreaterThan(StoryPlayerGlobals.VersionWhereStoryGUIDWasIntroduced);
        }

    }

}

/*
 * Extension methods that gather a Story's resources and compare its export version. Persistent
 * resources are the story-level loading images, navigation buttons, music and click sound, and any
 * whose IsEmpty is true are skipped. The "all" methods yield those first and then each page's
 * resources in page order. Every enumerator is lazy through yield return, so nothing is read until
 * the caller iterates, and each iteration reads the story again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
    public static class StoryUtilExtensions
    {
        /// <summary>
        /// An empty or null export version string returns false, so such a story counts as not
        /// meeting any version. Otherwise the string is parsed into a SemanticVersion and the
        /// comparison is left to IsEqualOrGreaterThan.
        /// </summary>
        public static bool WasExportedForPlayerVersionEqualOrGreaterThan(this Story story, SemanticVersion semanticVersion)
        {
            string exportedForPlayerVersion = story.ExportSettings.ExportedForStoryPlayerVersion; 

            if (string.IsNullOrEmpty(exportedForPlayerVersion))
            {
                return false;
            }
            
            SemanticVersion storyPlayerVersion = new SemanticVersion(exportedForPlayerVersion);

            return storyPlayerVersion.IsEqualOrGreaterThan(semanticVersion);
        }
        
        /// <summary>
        /// Images come first, then audio, and fonts are not included. The resulting order is
        /// persistent images, page images, persistent audio, then page audio.
        /// </summary>
        public static IEnumerable<StoryResource> GetAllResources(this Story story)
        {
            foreach (StoryImageResource imageResource in story.GetAllImageResources())
            {
                yield return imageResource;
            }
            
            foreach (StoryAudioResource audioResource in story.GetAllAudioResources())
            {
                yield return audioResource;
            }
        }

        public static IEnumerable<StoryResource> GetAllPersistentResources(this Story story)
        {
            foreach (StoryImageResource imageResource in story.GetPersistentImageResources())
            {
                yield return imageResource;
            }
            
            foreach (StoryAudioResource audioResource in story.GetPersistentAudioResources())
            {
                yield return audioResource;
            }
        }

        /// <summary>
        /// Nothing is deduplicated, so an image that is persistent and also returned by a page's
        /// GetImageResources is yielded twice.
        /// </summary>
        public static IEnumerable<StoryImageResource> GetAllImageResources(this Story story)
        {
            foreach (StoryImageResource imageResource in story.GetPersistentImageResources())
            {
                yield return imageResource;
            }

            foreach (StoryPage storyPage in story.Pages)
            {
                foreach (StoryImageResource imageResource in storyPage.GetImageResources())
                {
                    yield return imageResource;
                }
            }
        }
        
        public static IEnumerable<StoryAudioResource> GetAllAudioResources(this Story story)
        {
            foreach (StoryAudioResource audioResource in story.GetPersistentAudioResources())
            {
                yield return audioResource;
            }

            foreach (StoryPage storyPage in story.Pages)
            {
                foreach (StoryAudioResource audioResource in storyPage.GetAudioResources())
                {
                    yield return audioResource;
                }
            }            
        }

        public static IEnumerable<StoryImageResource> GetPersistentImageResources(this Story story)
        {
            // The order is fixed as loading activity, loading background, next, previous, then
            // close, and empty slots are dropped, so this yields between zero and five images.
            if (!story.LoadingActivityImage.IsEmpty)
            {
                yield return story.LoadingActivityImage;
            }
            
            if (!story.LoadingBackgroundImage.IsEmpty)
            {
                yield return story.LoadingBackgroundImage;
            }

            if (!story.NextButton.IsEmpty)
            {
                yield return story.NextButton;
            }
            
            if (!story.PreviousButton.IsEmpty)
            {
                yield return story.PreviousButton;
            }

            if (!story.CloseButton.IsEmpty)
            {
                yield return story.CloseButton;
            }
        }        
        
        public static IEnumerable<StoryAudioResource> GetPersistentAudioResources(this Story story)
        {
            // Background music comes before the click sound, and each is yielded only when it is
            // not empty.
            if (!story.BackgroundMusic.IsEmpty)
            {
                yield return story.BackgroundMusic;
            }
            
            if (!story.ButtonClickSound.IsEmpty)
            {
                yield return story.ButtonClickSound;
            }
        }
        
        public static IEnumerable<StoryFontResource> GetPersistentFontResources(this Story story)
        {
            // Unlike the image and audio methods, this has no IsEmpty check, so it always yields
            // exactly one item, whatever its value.
            yield return story.TextAttributes.Font;
        }        
    }
}

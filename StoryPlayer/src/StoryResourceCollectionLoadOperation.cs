/*
 * Groups the load operations for a story's images, sounds and fonts into one object that a
 * coroutine can yield on. Unity polls keepWaiting each frame, and each poll drops finished
 * operations from the pending list, counting failures and collecting resources that loaded. Once
 * none remain, Success is set. Progress and Finished are derived from the pending list, so they
 * only change when keepWaiting is polled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
    public class StoryResourceCollectionLoadOperation : CustomYieldInstruction
    {
        /// <summary>
        /// Stays false until keepWaiting has seen every operation finish, then is true only if none
        /// failed.
        /// </summary>
        public bool Success { get; private set; }

        public float Progress
        {
            get
            {
                // Share of operations already removed: with 4 in total and 1 pending this gives 1
                // - 1/4 = 0.75.
                return 1.0f - ((float)NumPendingOperations/(float)totalOperations);
            }
            
        }

        public bool Finished
        {
            get { return NumPendingOperations == 0; }
        }

        public int NumPendingOperations
        {
            get { return resourceLoadPendingOperations.Count; }
        }

        public override bool keepWaiting
        {
            get
            {
                // Finished operations are counted and removed in the same pass, so no failure is
                // counted twice across polls.
                resourceLoadPendingOperations.RemoveAll(operation =>
                {
                    if (operation.Finished)
                    {
                        if (operation.Success == false)
                        {
                            failedResources++;
                        }
                        else
                            LoadedResources.Add(operation.Resource);

                        return true;
                    }
                    return false;
                });

                if (NumPendingOperations > 0)
                {
                    return true;
                }

                Success = failedResources == 0;
                return false;
            }
        }


        private int failedResources = 0;
        private List<StoryResourceLoadOperation> resourceLoadPendingOperations = new List<StoryResourceLoadOperation>();
        public List<StoryResource> LoadedResources = new List<StoryResource>();

        private int totalOperations;
        /// <summary>
        /// The preload flag goes to image and sound operations only; font operations take the
        /// shared font cache instead. totalOperations is fixed here from the combined count.
        /// </summary>
        public StoryResourceCollectionLoadOperation(StoryImageResource[] images, StoryAudioResource[] sounds, StoryFontResource[] fonts, StorySharedFontCache FontCache, bool preload = false)
        {
            resourceLoadPendingOperations.Clear();

            foreach (var image in images)
            {
                resourceLoadPendingOperations.Add(new StoryImageResourceLoadOperation(image, preload));
            }

            foreach (var sound in sounds)
            {
                resourceLoadPendingOperations.Add(new StoryAudioResourceLoadOperation(sound, preload));
            }

            foreach(var font in fonts)
            {
                resourceLoadPendingOperations.Add(new StoryFontResourceLoadOperation(font, FontCache));
            }

            totalOperations = NumPendingOperations;
        }
    }
}

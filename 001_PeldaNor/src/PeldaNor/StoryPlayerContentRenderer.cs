/*
 * On Start, resolves the story's resource URLs against StoryBaseURL, then dispatches a load-story
 * action through the Flux dispatcher carrying the story and its initial page index. Resolving
 * first means the load sees the resolved URLs.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;
using Flux;

namespace PeldaNor
{
    public class StoryPlayerContentRenderer : MonoBehaviour
    {
        public Story Story;
        public int StoryInitialPageIndex;
        public string StoryBaseURL = string.Empty;

        private void Start()
        {
            StoryResourceURLResolver.ResolveResourceURLs(StoryBaseURL, Story);

            var payload = new LoadStoryPayload
            {
                Story = Story,
                InitialPageIndex = StoryInitialPageIndex
            };
            FluxDispatcher.Instance.Dispatch (new FluxAction (FluxActionType.STORYPLAYER_LOAD_STORY, payload));
        }
    }
}

/*
 * Picks which story player hierarchy to activate, ahead of default-order scripts: both roots are
 * switched off, then the customizable one is enabled for CreateStory or ReadCreatedStory payloads
 * and the non-customizable one for anything else.
 */
using FluxUnity;
using StoryPlayer;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PeldaNor
{
    [DefaultExecutionOrder(-300)]
    public class StoryPlayerScene : MonoBehaviour
    {
        public GameObject NonCustomizableStoryRoot;
        public GameObject CustomizableStoryRoot;

        private void Awake()
        {
            NonCustomizableStoryRoot.SetActive(false);
            CustomizableStoryRoot.SetActive(false);
            var contentPayload = UnitySingleton<ContentManager>.Instance.GetPayload(ContentType.StoryPlayer);
            if (contentPayload is CreateStory || contentPayload is ReadCreatedStory)
            {
                CustomizableStoryRoot.SetActive(true);
            }
            else
            {
                NonCustomizableStoryRoot.SetActive(true);
            }
        }
    }
}

/*
 * Shows the cover screen that ends story creation. Show stores the continue callback and opens the
 * panel through its animator bool. It then sets the avatar sprite, loads the surprise image from
 * its URL, and writes the names, the author line and the story title with a preposition. The Next
 * button calls the stored action.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNor
{
    public class StoryMakersStoryCreationCoverRenderer : MonoBehaviour
    {
        public string BoolAnimatorParamString = "Shelf_ON";
        public Animator Animator;

        public Image AvatarImageRenderer;
        public Image SurpriseImageRenderer;
        public Text NamesTextRenderer;
        public Text InTextRenderer;
        public Text ByTextRenderer;
        public Button NextButton;

        private Action OnContinueToStory;

        public void HideNow()
        {
            gameObject.SetActive(false);
        }

        public void Hide()
        {
            // Only clears the animator bool and leaves the object active, unlike HideNow, which
            // deactivates it at once.
            Animator.SetBool(BoolAnimatorParamString, false);
        }

        public void Show(string storyName, StoryMakersAvatar Avatar, StoryMakersSurprise Surprise, Action OnContinueToStory)
        {
            this.OnContinueToStory = OnContinueToStory;

            gameObject.SetActive(true);
            Animator.SetBool(BoolAnimatorParamString, true);

            // Set up next button
            NextButton.onClick.RemoveAllListeners();
            // Listeners are cleared first so that repeated Show calls leave a single handler on
            // the button.
            NextButton.onClick.AddListener(OnNextButtonClicked);

            AvatarImageRenderer.sprite = Avatar.Sprite;
            StoryMakersSurpriseImageLoader.Instance.LoadSpriteIntoImage(SurpriseImageRenderer, Surprise.ImageURL);

            NamesTextRenderer.text = string.Format("{0} AND {1}", Surprise.Name, Avatar.Name);
            ByTextRenderer.text = string.Format("by {0}", Avatar.Name);
            InTextRenderer.text = GetPropositionToUseForStoryName(storyName) + storyName;
        }

        /// <summary>
        /// "Pirate Ship" gives "on Pirate Ship", and any other name gives "in ..."; the prefix
        /// match is case-sensitive.
        /// </summary>
        private static string GetPropositionToUseForStoryName(string storyName)
        {
            if (storyName.StartsWith("Pirate"))
                return "on ";

            return "in ";
        }

        private void OnNextButtonClicked()
        {
            OnContinueToStory();
        }
    }
}

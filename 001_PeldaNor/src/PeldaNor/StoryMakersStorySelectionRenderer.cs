/*
 * Lets the user pick one story template from a fixed row of tiles and confirm with Next. Show
 * binds each tile to the template at the same index in Stories. A tile click marks that tile and
 * reveals Next, and Next hands the marked template to the callback given to Show.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class StoryMakersStorySelectionRenderer : MonoBehaviour
    {
        public string BoolAnimatorParamString = "Shelf_ON";

        public Animator Animator;

        private Action<StoryMakersCatalogStoryTemplate> OnStorySelected;

        public Button NextButton;

        public StoryMakersCatalogStoryTemplate[] Stories;

        public StoryMakersStorySelectionItemRenderer[] ItemRenderers;

        private StoryMakersCatalogStoryTemplate currentlySelectedStory;
        private StoryMakersStorySelectionItemRenderer _selectionItemRenderer;

        public void HideNow()
        {
            gameObject.SetActive(false);
        }

        public void Hide()
        {
            Animator.SetBool(BoolAnimatorParamString, false);
        }

        public void Show(Action<StoryMakersCatalogStoryTemplate> OnStorySelected)
        {
            // Next stays hidden until a tile is picked, so OnNextButtonClicked is reached only
            // once a story has been set.
            NextButton.gameObject.SetActive(false);

            NextButton.onClick.RemoveAllListeners();
            NextButton.onClick.AddListener(OnNextButtonClicked);

            this.OnStorySelected = OnStorySelected;

            gameObject.SetActive(true);
            Animator.SetBool(BoolAnimatorParamString, true);

            // ItemRenderers[i] is paired with Stories[i], so Stories needs at least as many
            // entries as there are tiles.
            int i = 0;
            foreach (StoryMakersStorySelectionItemRenderer itemRenderer in ItemRenderers)
            {
                itemRenderer.Show(Stories[i], OnStorySelectedByUser);
                i++;
            }
        }

        private void OnNextButtonClicked()
        {
            OnStorySelected(currentlySelectedStory);
        }

        private void OnStorySelectedByUser(
            StoryMakersStorySelectionItemRenderer itemRenderer, StoryMakersCatalogStoryTemplate story)
        {
            // Clicking the already marked tile again skips the unselect step and just marks it
            // again.
            if (_selectionItemRenderer != null && _selectionItemRenderer != itemRenderer)
            {
                _selectionItemRenderer.SetSelected(false);
            }

            _selectionItemRenderer = itemRenderer;
            currentlySelectedStory = story;
            itemRenderer.SetSelected(true);

            NextButton.gameObject.SetActive(true);
        }
    }
}

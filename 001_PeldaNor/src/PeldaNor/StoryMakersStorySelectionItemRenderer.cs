/*
 * One story tile in the template picker. Show binds a template and a click callback, and
 * ProcessClicked reports the tile and its template back. SetSelected toggles the tile's highlight
 * through the "Story_selection" animator bool.
 */
using System;
using UnityEngine;

namespace PeldaNor
{
    public class StoryMakersStorySelectionItemRenderer : MonoBehaviour
    {
        public Animator Animator;

        private StoryMakersCatalogStoryTemplate StoryTemplate;
        public Action<StoryMakersStorySelectionItemRenderer, StoryMakersCatalogStoryTemplate> OnClick;

        public void Show(
            StoryMakersCatalogStoryTemplate storyTemplate,
            Action<StoryMakersStorySelectionItemRenderer, StoryMakersCatalogStoryTemplate> OnClick)
        {
            StoryTemplate = storyTemplate;
            this.OnClick = OnClick;
        }

        public void SetSelected(bool selected)
        {
            Animator.SetBool("Story_selection", selected);
        }

        public void ProcessClicked()
        {
            OnClick(this, StoryTemplate);
        }
    }
}

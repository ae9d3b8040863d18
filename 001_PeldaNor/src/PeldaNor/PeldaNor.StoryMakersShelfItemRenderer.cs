/*
 * One book on the shelf: Show fills its title lines, avatar sprite and surprise image from a saved
 * story and keeps two callbacks. A tap reports the story; the remove button first asks for
 * confirmation through the shared MessageBox, and the delegate given to the message box reports
 * this item to the remove callback.
 */
using System;
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class StoryMakersShelfItemRenderer : MonoBehaviour
    {
        private Action<StoryMakersCreatedStory> OnStoryClicked;
        private StoryMakersCreatedStory story;

        public Text BookTitleCharacters;
        public Text BookTitleStoryName;
        public Text BookByWho;
        
        public Image AvatarImageRenderer;
        public Image SurpriseImageRenderer;
        private Action<StoryMakersShelfItemRenderer> OnRemoveClickedCallback;

        /// <param name="avatarSprite">Can be a local resource has the chance to work offline</param>
        public void Show(Sprite avatarSprite, StoryMakersCreatedStory story, Action<StoryMakersCreatedStory> OnClick, Action<StoryMakersShelfItemRenderer> OnRemoveClicked)
        {
            this.story = story;
            OnStoryClicked = OnClick;
            // For surprise 'Dragon', avatar 'Owl' and story 'Forest' the lines read 'Dragon and
            // Owl', 'in The Forest' and 'by Owl'.
            BookTitleCharacters.text = story.SurpriseUsed.Name + " and " + story.AvatarUsed.Name;
            BookTitleStoryName.text = "in The " + story.StoryName;
            BookByWho.text = "by " + story.AvatarUsed.Name;
            // The surprise image is loaded from its URL by the shared loader, while the avatar
            // sprite arrives ready-made.
            StoryMakersSurpriseImageLoader.Instance.LoadSpriteIntoImage(SurpriseImageRenderer, story.SurpriseUsed.ImageURL);
            AvatarImageRenderer.sprite = avatarSprite;
            OnRemoveClickedCallback = OnRemoveClicked;
        }
        
        public void ProcessClick()
        {
            OnStoryClicked.Invoke(story);
        }

        public void ProcessRemoveClick()
        {
            UnitySingleton<MessageBox>.Instance.ShowMessageAsync("Remove story", "Are you sure you want to remove the story you've created?", true, delegate(object a)
            {
                this.OnRemoveClickedCallback.Invoke(this);
            }, null);
        }
    }
}

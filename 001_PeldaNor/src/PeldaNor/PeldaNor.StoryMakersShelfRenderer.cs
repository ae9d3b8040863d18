/*
 * Shows the shelf of saved stories: Show plays the shelf animation and sets the avatar picture on
 * every call, but builds the book items from the library store's stories only the first time. Each
 * book opens its story in the story player when tapped, and its remove action dispatches
 * RemoveStory and shrinks the book away. The edit-avatar button hands control back to
 * StoryMakersScene.
 */
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class StoryMakersShelfRenderer : MonoBehaviour
    {
        public Animator Animator;
        public string BoolAnimatorParamString = "Shelf_ON";
        public StoryMakersShelfItemRenderer BaseItemRenderer;
        public RectTransform ItemParent;
        public Image AvatarImageRenderer;
        public GameObject CreateYourFirstStory;
        public StoryMakersScene StoryMakersScene;
        public StoryMakersAvatarDatabase AvatarDatabase;
        private bool alreadyShown = false;
        
        public void HideNow()
        {
            gameObject.SetActive(false);
        }
        
        public void Hide()
        {
            Animator.SetBool(BoolAnimatorParamString, false);
        }

        public void OnEditAvatarButtonClicked()
        {
            StartCoroutine(StoryMakersScene.GoFromShelfToAvatarSelection());
        }

        public void Show(StoryMakersAvatar Avatar)
        {
            gameObject.SetActive(true);
            Animator.SetBool(BoolAnimatorParamString, true);
            // Set before the early return so a changed avatar appears on every later show.
            AvatarImageRenderer.sprite = Avatar.Sprite;   
            
            if (alreadyShown) return;
            
            var stories = FluxBaseMonoBehaviourStore<StoryMakersLibraryStore>.Instance.Database.Stories;
            // The first-story hint is shown only when the list is empty.
            CreateYourFirstStory.SetActive(stories.Count == 0);
            int i = 0;
            foreach (var story in stories)
            {
                // Each story keeps the avatar index it was made with; the sprite is fetched from
                // the database by that index, so the index must still be in range.
                var avatarSprite = AvatarDatabase.Images[story.AvatarUsed.ImageDatabaseIndex].Sprite;
                
                var storyItem = Instantiate(BaseItemRenderer.gameObject, ItemParent);
                var storyItemRenderer = storyItem.GetComponent<StoryMakersShelfItemRenderer>();
                
                // Copy captured by the remove lambda.
                StoryMakersCreatedStory thisStory = story;
                
                storyItemRenderer.Show(avatarSprite, story, OnStoryClicked, itemRenderer =>
                {
                    OnRemoveStoryClicked(itemRenderer, thisStory);
                });
                i++;
            }

            alreadyShown = true;
        }

        void OnRemoveStoryClicked(StoryMakersShelfItemRenderer itemRenderer, StoryMakersCreatedStory story)
        {
            FluxUnity.FluxDispatcher<MKDispatcher>.Instance.Dispatch(new RemoveStory
            {
                Story = story,
            });
            // The item is only scaled to zero over half a second; its GameObject stays in the
            // hierarchy.
            itemRenderer.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack);
        }

        void OnStoryClicked(StoryMakersCreatedStory story)
        {
            ContentManager.OpenStoryPlayer(new ReadCreatedStory
            {
                Avatar = story.AvatarUsed,
                Surprise = story.SurpriseUsed,
                StoryURL = story.StoryURL,
                ChoicesMade = story.ChoicesMade,
            });
        }
    }
}

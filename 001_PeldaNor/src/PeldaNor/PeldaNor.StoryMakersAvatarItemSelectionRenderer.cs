/*
 * One tile in the avatar picker: Render fills its sprite, stores the image's database index and
 * swaps in the click callback, and a button click reports the tile itself through that callback.
 * Select and UnSelect only flip a bool on the tile's animator; the owning picker decides which
 * tile is highlighted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class StoryMakersAvatarItemSelectionRenderer : MonoBehaviour
    {
        public Image AvatarImageRenderer;
        public Animator SelectionAnimator;
        
        /// <summary>
        /// Starts as an empty delegate so a click before Render does nothing.
        /// </summary>
        public Action<StoryMakersAvatarItemSelectionRenderer> OnItemSelected = delegate(StoryMakersAvatarItemSelectionRenderer a) {  };

        public string SelectionAnimatorBoolParam = "Selected";

        public int AvatarDatabaseIndex { get; private set; }

        public void Render(StoryMakerAvatarImage storyMakerAvatarImage, Action<StoryMakersAvatarItemSelectionRenderer> Callback)
        {
            AvatarImageRenderer.sprite = storyMakerAvatarImage.Sprite;
            AvatarDatabaseIndex = storyMakerAvatarImage.Index;
            OnItemSelected = Callback;
        }
        
        public void ProcessButtonClick()
        {
            OnItemSelected.Invoke(this);
        }

        public void UnSelect()
        {
            SelectionAnimator.SetBool(SelectionAnimatorBoolParam, false);
        }

        public void Select()
        {
            SelectionAnimator.SetBool(SelectionAnimatorBoolParam, true);
        }
    }
}

/*
 * Shows one surprise in a scroller slot and loads its image only while the slot is on screen.
 * Render binds the item and the click callback and sets the selection animation, but it clears the
 * sprite. BecameVisible then starts the load, while BecameInvisible and OnDisable cancel it and
 * drop the sprite so that recycled slots do not show a stale picture.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class StoryMakersSurpriseItemSelectionRenderer : MonoBehaviour
    {
        public Image SurpriseImageRenderer;
        /// <summary>
        /// A no-op default keeps ProcessButtonClick from failing on a null delegate before Render
        /// supplies a callback.
        /// </summary>
        public Action<StoryMakersSurpriseItemSelectionRenderer> OnItemSelected = delegate(StoryMakersSurpriseItemSelectionRenderer a) { };

        public Animator SelectionAnimator;
        public string SelectionAnimatorBoolParam = "Selected";

        public SurpriseItem CurrentSurprise { get; private set; }

        public void Render(
            bool selected,
            SurpriseItem surprise,
            Action<StoryMakersSurpriseItemSelectionRenderer> Callback)
        {
            CurrentSurprise = surprise;

            SurpriseImageRenderer.sprite = null;
            OnItemSelected = Callback;

            if (selected)
            {
                Select();
            }
            else
            {
                UnSelect();
            }
        }

        public void BecameVisible()
        {
            if (CurrentSurprise == null)
            {
                return;
            }

            // A slot that already has its sprite is not loaded again.
            if (SurpriseImageRenderer.sprite != null)
            {
                return;
            }

            StoryMakersSurpriseImageLoader.Instance.LoadSpriteIntoImage(SurpriseImageRenderer, CurrentSurprise.image);
        }

        public void BecameInvisible()
        {
            if (CurrentSurprise == null)
            {
                return;
            }

            if (!CurrentSurprise.image.StartsWith("local://"))
            {
                ImageHelper.CancelLoadImage(CurrentSurprise.image);
            }

            SurpriseImageRenderer.sprite = null;
            UnSelect();
        }

        private void OnDisable()
        {
            if (CurrentSurprise != null)
                StoryMakersSurpriseImageLoader.Instance.CancelLoadImage(CurrentSurprise.image);

            SurpriseImageRenderer.sprite = null;
        }

        public void ProcessButtonClick()
        {
            OnItemSelected(this);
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

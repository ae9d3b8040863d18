/*
 * Runs a paged tutorial slideshow inside a window driven by its own Animator. Open works only from
 * the hidden window state: it resets to the first image, fills the previous/current/next image
 * slots and, once the window reaches standby, lights the matching bullet. Next and Previous move
 * _CurrentIndex, swap the "Active" bullet and fire a slide trigger, but are ignored while the
 * slideshow is away from its centered state. OnSlideFinish then refreshes the three slots around
 * the new index. BulletList is kept index-parallel to ImageList, so both lists must stay the same
 * length.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;

using DG.Tweening;

namespace PeldaNor
{
    public class CamTutorialHandler : MonoBehaviour
    {
        /// <summary>
        /// Hashed state names are compared against shortNameHash of the current animator state,
        /// layer 0.
        /// </summary>
        static int CenteredState = Animator.StringToHash("slideshow_center_position");
        static int WindowOpenedState = Animator.StringToHash("Slideshow_window_standby");
        static int WindowClosedState = Animator.StringToHash("Slideshow_window_hidden");


        public Animator SlideShow;

        public List<Animator> BulletList;

        public List<Sprite> ImageList;

        public GameObject NextArrow;
        public GameObject PreviousArrow;

        public Image PreviousImage;
        public Image CurrentImage;
        public Image NextImage;

        public GameObject AutoHideMe;

        private int _CurrentIndex;
        Animator _WindowAnimator;

        void Start()
        {
            _CurrentIndex = 0;

            _WindowAnimator = GetComponent<Animator>();
        }

        public void Next()
        {
            // Stops at the last image and while a slide is still playing, so the index cannot run
            // past ImageList or skip ahead of the animation.
            if (_CurrentIndex == ImageList.Count - 1 || Sliding())
                return;

            BulletList[_CurrentIndex].SetBool("Active", false);

            _CurrentIndex++;
            BulletList[_CurrentIndex].SetBool("Active", true);

            SlideShow.SetTrigger("move_right");
        }

        public void Previous()
        {
            if (_CurrentIndex == 0 || Sliding())
                return;

            BulletList[_CurrentIndex].SetBool("Active", false);

            _CurrentIndex--;
            BulletList[_CurrentIndex].SetBool("Active", true);

            SlideShow.SetTrigger("move_left");
        }

        public void OnSlideFinish()
        {
            // At either end the neighbouring slot keeps its old sprite, since no image exists
            // before index 0 or after the last index.
            if (_CurrentIndex > 0)
            {
                PreviousImage.sprite = ImageList[_CurrentIndex-1];
            }

            CurrentImage.sprite = ImageList[_CurrentIndex];
            CurrentImage.preserveAspect = true;
            if (_CurrentIndex + 1 < ImageList.Count)
            {
                NextImage.sprite = ImageList[_CurrentIndex + 1];
            }

        }

        public void Open()
        {
            // Any state other than hidden (opening, standby, closing) makes Open a no-op, so
            // repeated calls cannot restart the sequence.
            if (_WindowAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != WindowClosedState)
                return;

            _WindowAnimator.SetBool("Opened", true);
            _CurrentIndex = 0;
            OnSlideFinish();

            // Bullets are set after the window reaches standby, not here, because the window
            // animator may not have changed state yet.
            StartCoroutine(InitBullets());

            if (AutoHideMe != null)
            {
                AutoHideMe.SetActive(false);
            }
        }

        /// <summary>
        /// Removing images shrinks BulletList by the same range so the two lists stay parallel;
        /// e.g. 4 images and RemoveImageRange(1, 2) leave images and bullets 0 and 3. If only one
        /// image remains, bullets and both arrows are hidden instead and BulletList is left
        /// untouched.
        /// </summary>
        public void RemoveImageRange(int index, int count)
        {
            ImageList.RemoveRange(index, count);

            if (ImageList.Count == 1)
            {
                // just 1 image 
                foreach (var item in BulletList)
                {
                    item.gameObject.SetActive(false);
                }

                NextArrow.gameObject.SetActive(false);
                PreviousArrow.gameObject.SetActive(false);
                return;
            }

            BulletList.RemoveRange(index, count);
        }

        public void SetCustomTutorialImage(Sprite tutorialCustomImage)
        {
            // Replaces the first slide only; ImageList must hold at least one entry.
            ImageList[0] = tutorialCustomImage;
        }

        public void Close()
        {
            _WindowAnimator.SetBool("Opened", false);

            if (AutoHideMe != null)
            {
                AutoHideMe.SetActive(true);
            }
        }

        bool Sliding()
        {
            // A slide counts as in progress whenever the slideshow animator is in any state other
            // than the centered one.
            return SlideShow.GetCurrentAnimatorStateInfo(0).shortNameHash != CenteredState;
        }

        public IEnumerator InitBullets()
        {
            // need to wait because currently animator can take some time to update
            yield return new WaitUntil(() => _WindowAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == WindowOpenedState);

            for (int i = 0; i < BulletList.Count; i++)
            {
                BulletList[i].SetBool("Active", i == _CurrentIndex);
            }
        }
    }
}

/*
 * Drives a loading overlay through an Animator bool named "loading". Show activates the canvas and
 * raises the flag from a coroutine. That coroutine waits at least WaitTime seconds, then polls
 * every frame until Hide is called, and only then clears the flag. Hide just sets a shared field,
 * so the overlay stays up for at least the minimum wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EmojiMusic.UI
{
    public class EmojiMusic_LoadingManager : MonoBehaviour
    {
        public Canvas canvas;
        public GameObject transitionElement;

        private bool shouldHide;
        private WaitForSeconds animationWait;

        public float WaitTime
        {
            get 
            {
                return 1f;
            }
        }

        public void Show()
        {
            StartCoroutine(_Show());
        }

        public bool IsShowing
        {
            get
            {
                return transitionElement.GetComponent<Animator>().GetBool("loading");
            }
        }

        IEnumerator _Show()
        {
            // Reset first so a Hide left over from an earlier show does not end this one at once.
            shouldHide = false;
            canvas.gameObject.SetActive(true);
            transitionElement.GetComponent<Animator>().SetBool("loading", true);

            if (animationWait == null)
            {
                animationWait = new WaitForSeconds(WaitTime);
            }
            yield return animationWait;

            while (!shouldHide)
            {
                yield return null;
            }

            transitionElement.GetComponent<Animator>().SetBool("loading", false);
        }

        public void Hide()
        {
            shouldHide = true;
        }
    }
}

/*
 * Shows a loading transition by setting the Animator flag "loading" on transitionElement, keeps it
 * set for at least WaitTime seconds, then clears it after Hide is called. Start shows it at once,
 * and the space key toggles between Show and Hide by reading the same flag through IsShowing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EmojiMusic
{
    public class EmojiMusic_IntroLoadingRenderer : MonoBehaviour
    {
        public float WaitTime { get { return 1.0f; } }

        public Canvas canvas;
        public GameObject transitionElement;

        private bool shouldHide;
        /// <summary>
        /// Built on first use and then reused, because its length is the constant WaitTime.
        /// </summary>
        private WaitForSeconds animationWait;

        public void Show()
        {
            StartCoroutine(_Show());
        }

        public bool IsShowing { get { return transitionElement.GetComponent<Animator>().GetBool("loading"); } }
        private IEnumerator _Show()
        {
            // Reset first so that a Hide left over from an earlier cycle does not end this one at
            // once.
            shouldHide = false;
            canvas.gameObject.SetActive(true);
            transitionElement.GetComponent<Animator>().SetBool("loading", true);

            if (animationWait == null)
            {
                animationWait = new WaitForSeconds(WaitTime);
            }

            // The minimum display time runs before shouldHide is checked, so a Hide during this
            // wait only takes effect after it.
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

        private void Start()
        {
            Show();
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                if (IsShowing)
                {
                    Debug.Log("HIDDING");
                    Hide();
                    return;
                }
                Debug.Log("SHOWING");
                Show();
            }
        }
    }
}

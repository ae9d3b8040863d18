/*
 * Overlay singleton that plays a loading animation. Show sets the Animator's "loading" bool, waits
 * WaitTime, then polls each frame until Hide is called, and finally clears the bool. IsShowing
 * reads that same bool, so it stays true for at least WaitTime after Show.
 */
using UnityEngine;
using System.Collections;

namespace PeldaNor
{
    [Prefab("Prefabs/Transition Renderer")]
    public class SceneTransitionRenderer : UnitySingleton<SceneTransitionRenderer>
    {
        public Canvas canvas;
        public GameObject transitionElement;
        bool shouldHide;
        /// <summary>
        /// Built once and reused on every Show, since WaitTime is fixed at 1 second.
        /// </summary>
        WaitForSeconds animationWait;
        public float WaitTime
        {
            get
            {
                return 1;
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
                return (transitionElement.GetComponent<Animator>().GetBool("loading"));
            }
        }

        IEnumerator _Show()
        {
            shouldHide = false;

            canvas.gameObject.SetActive(true);

            transitionElement.GetComponent<Animator>().SetBool("loading", true);
            if (animationWait == null) {
                animationWait = new WaitForSeconds(WaitTime);
            }
            yield return animationWait;

            // Only Show resets shouldHide, so a Hide during the initial wait still takes effect
            // once the wait ends.
            while(!shouldHide)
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

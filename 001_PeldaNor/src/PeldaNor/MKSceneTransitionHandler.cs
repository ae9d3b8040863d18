/*
 * Drives a loading transition overlay: Show starts a coroutine that turns the canvas on and sets
 * the animator's loading flag, holds it for at least WaitTime seconds, then clears it once Hide
 * has been called.
 */
using System.Collections;
using UnityEngine;

namespace PeldaNor
{
    [Prefab("Prefabs/Transition Handler")]
    public class MKSceneTransitionHandler : UnitySingleton<MKSceneTransitionHandler>
    {
        public Canvas canvas;
        
        public float WaitTime {get{return 1;}}

        
        public GameObject transitionElement;
        private bool shouldHide;
        WaitForSeconds animationWait;
        
        Coroutine _CR;
        
        public void Show()
        {
            // A second Show stops the running coroutine and hides the canvas before restarting.
            if (_CR != null)
            {
                StopCoroutine(_CR);
                canvas.gameObject.SetActive(false);
            }
            _CR = StartCoroutine(_Show());
        }

        public bool IsShowing { get { return transitionElement.GetComponent<Animator>().GetBool("loading"); } }
        
        IEnumerator _Show()
        {
            yield return new WaitForEndOfFrame();
            // This reset runs a frame after Show, so a Hide issued before this point is discarded.
            shouldHide = false;
            canvas.gameObject.SetActive(true);
            transitionElement.GetComponent<Animator>().SetBool("loading", true);
            if (animationWait == null)
                animationWait = new WaitForSeconds(WaitTime);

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

/*
 * Swaps a step's sprite, optionally running the animator's Hidden state around the change.
 */
namespace DorraFen
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Scripting;
    using UnityEngine.UI;

    public class ADStepImageController : MonoBehaviour
    {
        public Image Image;
        public Animator Animator;

        private static readonly int s_Hidden = Animator.StringToHash("Hidden");

        public void Hide()
        {
            Animator.SetBool(s_Hidden, true);
        }

        /// <summary>
        /// Runs as a coroutine. When animating from a shown state, it hides, waits half a second,
        /// then shows again, and the sprite is replaced last.
        /// </summary>
        public IEnumerator SetImage(Sprite sprite, bool animate)
        {
            if (animate)
            {
                if (!Animator.GetBool(s_Hidden))
                {
                    Animator.SetBool(s_Hidden, true);
                    yield return new WaitForSeconds(0.5f);
                }

                Animator.SetBool(s_Hidden, false);
            }

            this.Image.sprite = sprite;
        }
    }
}

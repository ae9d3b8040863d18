/*
 * On click, plays the press animation and switches the linked avatar list in or out of delete
 * mode.
 */
using UnityEngine;
using UnityEngine.UI;


namespace PeldaNor
{
    public class AvatarDeleteButton : MonoBehaviour
    {
        public AvatarListRenderer Renderer;
        public Animator ButtonAnimator;

        public void Click()
        {
            ButtonAnimator.SetTrigger("Press");
            Renderer.ToggleDeleteMode();
        }


    }
}

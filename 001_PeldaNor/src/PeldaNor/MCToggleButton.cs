/*
 * A toggle whose on/off state lives in IsON and is pushed to the toggle animator's "ON" bool on
 * every frame where the two differ. OnClick flips the state and calls the one registered callback;
 * Toggle sets the state without calling it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor
{
    public class MCToggleButton : MonoBehaviour
    {
        public Animator ButtonAnimator;
        public Animator ToggleAnimator;


        public bool IsON
        {
            get;
            private set;
        }

        private UnityAction m_Action;

        public void AddCallback(UnityAction action)
        {
            // Replaces any earlier callback rather than adding to it.
            m_Action = action;
        }

        public void Toggle(bool value)
        {
            IsON = value;
        }

        void Update()
        {
            if (ToggleAnimator.GetBool("ON") != IsON)
            {
                ToggleAnimator.SetBool("ON", IsON);
            }
        }

        public void OnClick()
        {
            ButtonAnimator.SetTrigger("Pressed");
            Toggle(!IsON);

            if (m_Action != null)
            {
                m_Action();
            }
        }
    }
}

/*
 * Lets animation events run inspector-assigned UnityEvent slots by index, skipping indices past
 * the end and empty slots.
 */
using UnityEngine;
using UnityEngine.Events;

namespace RenleRo
{
    public class FPAnimationEventListener : MonoBehaviour
    {
        public UnityEvent[] Actions;

        public void ExecuteAction(int i)
        {
            if(i < Actions.Length && Actions[i] != null)
            {
                Actions[i].Invoke();
            }
        }
    }
}

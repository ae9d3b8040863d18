/*
 * Lets animation events invoke a serialized UnityEvent by index; an index at or past the array
 * end, or a null slot, does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PriteVik
{
    public class MPAnimationEventListener : MonoBehaviour
    {
        public UnityEvent[] Actions;

        public void ExecuteAction(int i)
        {
            if (i < Actions.Length && Actions[i] != null)
            {
                Actions[i].Invoke();
            }
        }
    }
}

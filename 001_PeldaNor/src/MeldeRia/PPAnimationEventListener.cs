/*
 * Lets Actions slots be fired by index: ExecuteAction invokes the UnityEvent at that position and
 * skips indices past the array's end and empty slots.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MeldeRia
{
    public class PPAnimationEventListener: MonoBehaviour
    {
        #region PROPERTIES
        
        public UnityEvent[] Actions;
        
        #endregion

        #region METHODS

        public void ExecuteAction(int i)
        {
            if (i < Actions.Length && Actions[i] != null)
            {
                Actions[i].Invoke();
            }
        }

        #endregion
    }
}

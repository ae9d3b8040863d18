/*
 * Gives a parameterless TriggerEvent method that, when called, invokes whatever listeners are
 * wired to the Callback UnityEvent.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace PeldaNor
{
    public class AnimationEventBridge : MonoBehaviour
    {
        public UnityEvent Callback;

        public void TriggerEvent()
        {
            if (Callback != null)
            {
                Callback.Invoke();
            }

        }
    }
}

/*
 * Invokes a UnityEvent once, Delay seconds after each time the component is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Emoji {
    public class ExecuteDelay : MonoBehaviour {

        [SerializeField]
        public UnityEvent Callback;
        public float Delay;

        private void OnEnable() {
            // Stopping first means that enabling again restarts the wait instead of running two
            // timers.
            StopAllCoroutines();
            StartCoroutine(ExecuteDelayCoroutine());
        }

        private IEnumerator ExecuteDelayCoroutine() {
            yield return new WaitForSeconds(Delay);
            // Guards against an unassigned event.
            if (Callback != null) {
                Callback.Invoke();
            }
        }
    }
}

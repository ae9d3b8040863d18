using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor
{
    /// <summary>
    /// Passes the renderer's visibility messages on to listeners, so a parent can react when a
    /// child's image enters or leaves the camera view.
    /// </summary>
    public class OnBecameVisibleNotifier : MonoBehaviour
    {
        public UnityEvent OnBecameVisibleEvent = new UnityEvent();
        public UnityEvent OnBecameInvisibleEvent = new UnityEvent();

        private void OnBecameVisible()
        {
            OnBecameVisibleEvent.Invoke();
        }

        private void OnBecameInvisible()
        {
            OnBecameInvisibleEvent.Invoke();
        }
    }
}

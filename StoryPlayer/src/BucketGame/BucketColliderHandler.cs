/*
 * Relays each 2D trigger entry to OnCollided; Initialize replaces that event with a new one,
 * dropping any earlier listeners.
 */
using UnityEngine;

namespace StoryPlayer.BucketGame {
    public class BucketColliderHandler : MonoBehaviour {
        public MyCollider2DEvent OnCollided;

        public void Initialize() {
            OnCollided = new MyCollider2DEvent();
        }

        void OnTriggerEnter2D(Collider2D other) {            
            if (OnCollided != null) OnCollided.Invoke(other);
        }
    }
}

/*
 * Moves a spawnable object to shadow the current bird. While not hit, it turns to face the bird on
 * the horizontal plane and eases toward the bird's x and a height just below it. That height never
 * drops below the ground under the object or rises above 200. Movement runs in FixedUpdate using
 * Clock.FixedDeltaTime, and each step is skipped while the last tracked bird is further along z
 * than this object.
 */
namespace FlyAngry {
    using FluxUnity;
    using UnityEngine;

    public class PigChoppaControler : Spawnable {
        public float speed = Mathf.PI;
        public float angle;
        public float radius = 0.5f;
        public float sideDist = 2;
        /// <summary>
        /// Lerp factor per fixed step: Speed 5 with a 0.02 step closes 10% of the gap each update.
        /// </summary>
        public float Speed = 5;
        public int curCircle;
        public Transform _Target;
        public bool Destroyable {
            get { return true; }
        }

        public bool Hit {
            get; set;
        }
        public bool Destroyed {
            get; private set;
        }

        public override void Initialize(ISpawnPointParameters sParameters) {
            base.Initialize(sParameters);
            Hit = false;
        }

        void FixedUpdate() {
            if (Hit) return;
            // Uses the target from the previous step, so tracking pauses while that bird is ahead
            // in z.
            if ((_Target != null) && (_Target.position.z > transform.position.z)) return;
            if (FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird != null) {
                _Target = FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird.transform;
            } else {
                _Target = null;
            }
            if (_Target != null) {
                var curpoint = _Target.position;
                // Keeping the object's own y makes LookAt rotate it only around the vertical axis.
                curpoint.y = transform.position.y;
                transform.LookAt(curpoint);
                var heightAt = GetHeightAtPoint(transform.position);
                curpoint = transform.position;
                // Bird at y 50 over ground at 30 gives 48; bird at y 20 over the same ground gives
                // 30.
                curpoint.y = Mathf.Clamp(_Target.position.y -2, heightAt, 200);
                // Z is left as is, so the object only slides sideways and vertically.
                curpoint.x = _Target.position.x;
                transform.position = Vector3.Lerp(transform.position, curpoint, Clock.FixedDeltaTime * Speed);
            }
        }

        /// <summary>
        /// Casts 500 units straight down; with no hit it assumes ground at height 10.
        /// </summary>
        private float GetHeightAtPoint(Vector3 curpoint) {
            RaycastHit hit;
            if (Physics.Raycast(new Ray(curpoint, Vector3.down), out hit, 500)) {
                return hit.point.y;
            } else {
                return 10;
            }
        }
        
    }
}

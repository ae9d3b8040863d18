/*
 * Runs a falling mine that drifts forward with the current bird and turns into a poison cloud.
 * Until ignited it drops at twice FallSpeed and advances in z at 70% of the bird's maximum speed.
 * It ignites when it comes within 5 units of the bird's height or collides with anything. Ignition
 * swaps the small solid collider for a wide trigger, shows the cloud and hides the body; a flier
 * entering the cloud triggers the camera blur. OnEnable restores the pre-ignition state so pooled
 * mines can be reused, and the mine returns itself to the pool once it is low, far behind or
 * without a bird.
 */
namespace FlyAngry {
    using FluxUnity;
    using UnityEngine;
    
    public class PoisonMine : MonoBehaviour {
        public float FallSpeed;
        public ParticleSystem CloudPS;
        public GameObject Root;
        private BaseFlier _Target;
        private SphereCollider _Collider;
        public bool _Ignited;
        /// <summary>
        /// A per-object Clock added on first enable and reinitialized to the World group on each
        /// enable.
        /// </summary>
        private Clock _Clock;
        private float _Velocity;

        void OnEnable() {
            Reset();
        }
        void FixedUpdate() {
            if (FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird == null) {
                FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(gameObject);
                return;
            }
            _Target = FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird;
            // The speed magnitude is re-read every step, so the forward drift follows changes in
            // the bird's maximum speed.
            _Velocity = _Target.MovementHandler.MaxVelocity.magnitude;
            if (!_Ignited) {
                var pos = this.transform.position;
                // With FallSpeed 10 and a 0.02 step, the mine drops 0.4 units.
                pos.y += _Clock.FixedDeltaTime * (-FallSpeed) * 2;
                pos.z += (_Velocity * _Clock.FixedDeltaTime) * 0.7f;
                this.transform.position = pos;
                if (Mathf.Abs(pos.y - _Target.transform.position.y) < 5) {
                    Ignite();
                }
            }

            // These despawn checks run whether or not the mine has ignited.
            if ((transform.position.y <= 10) || ((transform.position.z - _Target.transform.position.z) < -100)) {
                FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.MainPool.Despawn(gameObject);
            }
        }

        /// <summary>
        /// Restores the pooled mine to its unignited state: radius-2 solid collider, cloud hidden,
        /// body shown.
        /// </summary>
        private void Reset() {
            if (_Collider == null) {
                _Collider = GetComponent<SphereCollider>();
            }
            if (_Clock == null ) {
                _Clock = gameObject.AddComponent<Clock>();
            }
            _Clock.InitalizeClock(ClockGroup.World);
            CloudPS.gameObject.SetActive(false);
            _Collider.radius = 2;
            _Collider.isTrigger = false;
            _Ignited = false;
            Root.SetActive(true);
            _Target = null;
        }

        /// <summary>
        /// The guard keeps a second collision or proximity check from re-emitting the cloud.
        /// </summary>
        private void Ignite() {
            if (_Ignited) return;
            _Ignited = true;
            if (_Collider == null) {
                _Collider = GetComponent<SphereCollider>();
            }
            // The radius grows from 2 to 7 and the collider becomes a trigger, so contact is
            // reported through OnTriggerEnter.
            _Collider.radius = 7;
            _Collider.isTrigger = true;
            CloudPS.gameObject.SetActive(true);
            CloudPS.Play();
            CloudPS.Emit(10);
            Root.SetActive(false);
        }

        void OnTriggerEnter(Collider other) {
            if (other.gameObject.GetComponent<BaseFlier>() != null) {
                FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CamHandler.ActivateBlur();
            }
        }

        /// <summary>
        /// Needs a non-trigger collider, so in practice this only fires before ignition.
        /// </summary>
        void OnCollisionEnter(Collision collision) {
            Ignite();
        }
    }
}

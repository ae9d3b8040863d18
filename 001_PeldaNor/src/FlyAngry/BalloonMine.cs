/*
 * Moves a pooled mine down at a fixed speed on its own World-group clock, while shifting it along
 * z to follow the current bird, and blows it up on contact or once it drops or falls behind.
 * OnEnable adds the clock only once and calls Reset, which re-arms the mine each time the pool
 * reuses it. Update, OnTriggerEnter and the Despawn coroutine share the _Exploded flag, so after
 * the first explosion both callbacks stop doing work until the next Reset.
 */
using System.Collections;
using UnityEngine;

namespace FlyAngry
{
    public class BalloonMine : MonoBehaviour
    {
        public float _Speed;
        public bool _Exploded;

        public ParticleSystem ExplosionPS;
        public GameObject Root;

        public Clock Clock { get; private set; }

        Transform _Target;
        Vector3 _LastTargetPos;

        void OnEnable()
        {
            if (Clock == null)
            {
                // The component is added only when missing, since OnEnable runs again each time
                // the pool reactivates the object.
                Clock = gameObject.AddComponent<Clock>();
            }

            Reset();
        }

        void Update()
        {
            if (_Exploded) return;

            if (_Target == null)
            {
                // Until a bird exists the mine stays frozen; the first bird found is then kept as
                // the target until Reset clears it.
                if (FlyAngryStore.Instance.CurrentBird == null) return;

                _Target = FlyAngryStore.Instance.CurrentBird.transform;
                _LastTargetPos = _Target.position;
            }

            var pos = transform.position;

            pos.y += Clock.DeltaTime * -_Speed;

            // track target delta z in case it changes direction
            var zShift = _Target.position.z - _LastTargetPos.z;
            // Only 90% of the bird's z movement is copied, so the bird slowly pulls ahead: a
            // 2-unit z move of the bird shifts the mine by 1.8.
            pos.z += zShift * 0.9f;
            _LastTargetPos = _Target.position;

            transform.position = pos;

            // if has gone far away, despawn;
            if (transform.position.y <= 10 || transform.position.z - _Target.position.z < -10.0f)
            {
                // Despawn sets _Exploded before its first yield, so the next Update returns early
                // and the coroutine is not started twice.
                StartCoroutine(Despawn());
            }
        }

        public void Reset()
        {
            _Exploded = false;
            _Speed = 8.0f;
            Root.SetActive(true);

            _Target = null;
            Clock.InitalizeClock(ClockGroup.World);
        }

        void OnTriggerEnter(Collider other)
        {
            if (_Exploded) return;

            var b = other.gameObject.GetComponent<BuildingTower>();

            // Destroy buildings
            if (b != null)
            {
                Debug.LogError("Destroying building");
                b.Activate();
                b.Break(transform.position, 1000);
                StartCoroutine(Despawn());
                return;
            }

            if (!other.isTrigger)
            {
                StartCoroutine(Despawn());
            }
        }

        IEnumerator Despawn()
        {
            _Exploded = true;

            // particle system explode
            ExplosionPS.Emit(100);

            Root.SetActive(false);

            // If has target is close, throw it back
            if (FlyAngryStore.Instance.CurrentBird != null &&
                Vector3.Distance(transform.position, FlyAngryStore.Instance.CurrentBird.transform.position) <= 10)
            {
                FlyAngryStore.Instance.CurrentBird.Kick();
            }

            yield return new WaitForSeconds(5.0f);

            Clock.Unregister();
            FlyAngryStore.Instance.MainPool.Despawn(gameObject, 0f);
        }
    }
}

/*
 * Drives a pig standing on a tower floor. While it is alive, its rigidbody is kinematic and a
 * coroutine fires a random idle or jump animation trigger every few seconds. It dies either
 * through Kick, which turns it into a physics body and dispatches a KickedPig event, or by being
 * struck by a flying BaseFlier. Dead is the shared flag that stops the animation loop and lets
 * each death path run only once.
 */
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;

namespace FlyAngry
{
    public class BuildingPig: MonoBehaviour
    {
        [SerializeField]
        public Animator PigAnimator;
        /// <summary>
        /// Set by either death path; RandomAnimation checks it on each pass, so the loop ends at
        /// most one wait after death.
        /// </summary>
        public bool Dead { get; private set; }

        private Rigidbody _Rigidbody;

        private void OnEnable()
        {
            _Rigidbody = GetComponent<Rigidbody>();
            _Rigidbody.isKinematic = true;
            Dead = false;
            StartCoroutine(RandomAnimation());
        }

        /// <summary>
        /// BuildingTower calls this after taking the pig from the pool, so a reused pig is
        /// kinematic, alive and animating again.
        /// </summary>
        public void Reset()
        {
            _Rigidbody = GetComponent<Rigidbody>();
            _Rigidbody.isKinematic = true;
            Dead = false;
            StartCoroutine(RandomAnimation());
        }

        IEnumerator RandomAnimation() {
            while (!Dead)
            {
                // Integer Random.Range excludes its upper bound, so choice is 0, 1 or 2 and the
                // wait below is 3, 4 or 5 seconds.
                int choice = Random.Range(0, 3);
                if (choice == 0)
                {
                    PigAnimator.SetTrigger("Idle_01");
                }else if (choice == 1)
                {
                    PigAnimator.SetTrigger("Idle_02");
                }else if (choice == 2)
                {
                    PigAnimator.SetTrigger("Jump");
                }
                yield return new WaitForSeconds(Random.Range(3, 6));
            }
        }

        public void Kick(Vector3 direction)
        {
            if (Dead)
            {
                return;
            }            
            Rigidbody rb = GetComponent<Rigidbody>();
            rb.isKinematic = false;
            rb.useGravity = true;
            rb.mass = 1;
            Dead = true;
            PigAnimator.SetTrigger("Pig_collision");
            // BuildingTower.Break passes MovementDirection*2000, so the applied force is that
            // direction scaled by 16,000,000 in total.
            _Rigidbody.AddForce(direction * 8000);
            _Rigidbody.AddTorque(new Vector3(1, 0, 1) * 10000, ForceMode.Impulse);
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new KickedPig());
        }

        private void OnCollisionEnter(Collision other)
        {
            if (Dead)
                return;
            
            BaseFlier flier = other.gameObject.GetComponent<BaseFlier>();
            // Only a flier that is still flying kills the pig; unlike Kick, this path keeps the
            // rigidbody kinematic and sends no KickedPig event.
            if (flier != null && flier.IsFlying)
            {
                Dead = true;
                PigAnimator.SetTrigger("Pig_collision");
            }
        }
    }
}

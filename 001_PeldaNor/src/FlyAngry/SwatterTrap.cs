/*
 * A spawnable trap whose animator flips to "Deployed" when a flying flier enters its trigger.
 * Enabling or initializing the trap resets it to undeployed, so each reuse starts fresh.
 */
using UnityEngine;

namespace FlyAngry
{
    public class SwatterTrap : Spawnable
    {
        public Animator SwatterAnimator;

        public bool Destroyable { get { return true; } }

        private void OnEnable()
        {
            Reset();
        }

        public override void Initialize(ISpawnPointParameters sParameters)
        {
            base.Initialize(sParameters);

            Reset();
        }

        public void Reset()
        {
            SwatterAnimator.SetBool("Deployed", false);
        }

        void OnTriggerEnter(Collider other)
        {
            // Colliders without a BaseFlier, and fliers that are not flying, are ignored.
            BaseFlier flier = other.gameObject.GetComponent<BaseFlier>();
            if (flier != null && flier.IsFlying)
            {
                SwatterAnimator.SetBool("Deployed", true);
            }
        }
    }
}

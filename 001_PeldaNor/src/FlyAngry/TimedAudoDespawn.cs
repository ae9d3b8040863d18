/*
 * Returns this object to the main pool after Delay seconds. The despawn is scheduled on every
 * enable, so each reuse from the pool gets a fresh timer.
 */
using UnityEngine;

namespace FlyAngry
{
    public class TimedAudoDespawn : MonoBehaviour
    {
        public float Delay;

        private void OnEnable()
        {
            Invoke("Despawn", Delay);
        }

        private void Despawn()
        {
            FlyAngryStore.Instance.MainPool.Despawn(this.gameObject, 0f);
        }
    }
}

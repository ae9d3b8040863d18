/*
 * A projectile that flies along its direction at 5 units per second once Initialize runs, and
 * returns itself to the projectile pool when it hits something that stops it. Each trigger contact
 * spawns a pooled hit effect, which is returned after its duration, and plays the impact sound
 * through the store.
 */
using UnityEngine;
using FluxUnity;

using PoolingSystem;

namespace StoryPlayer.Arkanoid
{
    public class ArkanoidProjectile : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem m_ProjectileHitEffect;

        [SerializeField]
        private SpriteRenderer m_MainLayer;
        [SerializeField]
        private Sprite m_MainSprite;

        [SerializeField]
        private AudioClip m_ImpactEffect;

        private bool m_Active;

        private Vector3 m_Direction;

        private const float SPEED = 5f;

        private const string POOL_PROJECTILES = "Projectiles";
        private const string POOL_EFFECTS = "Effects";

        public void Initialize(Vector3 direction, AudioClip impactEffect)
        {
            m_Active = true;
            m_Direction = direction;
            m_MainLayer.sprite = m_MainSprite;
            // A null clip keeps the current one, which comes either from the inspector or from an
            // earlier Initialize of this pooled instance.
            if (impactEffect != null)
                m_ImpactEffect = impactEffect;
        }

        private void Update()
        {
            if (!m_Active)
                return;

            // The direction is not normalised, so the multi-shot side shots at (±0.5, 1) move at
            // about 5.6 units per second.
            transform.position += m_Direction * SPEED * Time.deltaTime;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The effect and sound play on every contact, including the paddle, balls and other
            // projectiles, which do not stop the projectile.
            ParticleSystem s = PoolManager.Pools[POOL_EFFECTS].Spawn<ParticleSystem>(m_ProjectileHitEffect);
            s.transform.position = transform.position;
            s.Play();
            PoolManager.Pools[POOL_EFFECTS].Despawn(s, s.main.duration);
            FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance.PlayOneShot(m_ImpactEffect);

            var block = other.gameObject.GetComponent<ArkanoidBlock>();
            if (block != null)
            {
                block.DamageBlock();
                PoolManager.Pools[POOL_PROJECTILES].Despawn(this, 0f);
            }
            else if (
                !other.gameObject.GetComponent<ArkanoidPaddleRenderer>() &&
                !other.gameObject.GetComponent<ArkanoidBall>() &&
                !other.gameObject.GetComponent<ArkanoidProjectile>())
            {
                PoolManager.Pools[POOL_PROJECTILES].Despawn(this, 0f);
            }
        }

    }
}

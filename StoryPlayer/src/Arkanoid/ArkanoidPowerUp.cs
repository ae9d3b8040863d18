/*
 * A pooled power-up that falls after Initialize until it drops to a height limit or touches
 * something, then reports the outcome by passing itself to OnLost or OnPickedUp. Initialize resets
 * the sprites to the serialized defaults, applies the given art and sizes, and starts the
 * back-layer animation before it enables movement. Touching the paddle or a ball also dispatches a
 * pick event for its type, and OnDespawn clears the listeners of both events so a reused instance
 * starts with none.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FluxUnity;

using PoolingSystem;

namespace StoryPlayer.Arkanoid
{
    public class ArkanoidPowerUp : MonoBehaviour, IPoolObject
    {
        public MyMonoEvent OnPickedUp;
        public MyMonoEvent OnLost;

        [SerializeField]
        private SpriteRenderer m_FrontLayer;
        [SerializeField]
        private SpriteRenderer m_BackLayer;

        [SerializeField]
        private Vector2 m_Position;

        [SerializeField]
        private Sprite m_MainSprite;
        [SerializeField]
        private List<Sprite> m_BackSprites;

        [SerializeField]
        private BoxCollider2D m_Collider;

        private PowerUpType m_Type;

        private IEnumerator m_AnimBackCourotine;
        private AnimatedSprite m_BackAnimatedSprite;

        private float m_HeightLimit;

        private bool m_Initialized;
        private float m_Speed;

        public void Initialize(Transform parent, Vector2 size, Vector2 backSize, float heightLimit, Sprite mainSprite, AnimatedSprite backSprite, PowerUpType type)
        {
            // Resets to the serialized sprites first, so a null mainSprite or backSprite leaves
            // those defaults in place.
            SetDefaults();

            m_Type = type;

            if (mainSprite != null)
            {
                m_FrontLayer.sprite = mainSprite;
            }

            if (backSprite != null)
            {
                m_BackAnimatedSprite = backSprite;
                m_Collider.size = backSprite.SpriteList[0].bounds.size;
            }
            else
            {
                m_Collider.size = m_FrontLayer.sprite.bounds.size;
            }

            m_AnimBackCourotine = AnimationUtils.Animate(m_BackLayer, m_BackAnimatedSprite);
            StartCoroutine(m_AnimBackCourotine);


            transform.SetParent(parent, false);
            m_HeightLimit = heightLimit;

            m_Speed = 3;

            // The front scale maps the sprite's world size to size: a 64 px sprite at 100 pixels
            // per unit with a size.x of 0.32 gives scaleX 0.5.
            float scaleX = size.x / (m_FrontLayer.sprite.rect.width / m_FrontLayer.sprite.pixelsPerUnit);
            float scaleY = size.y / (m_FrontLayer.sprite.rect.height / m_FrontLayer.sprite.pixelsPerUnit);

            transform.localScale = new Vector2(scaleX, scaleY);

            if (backSprite != null)
            {
                // size.x / scaleX is the front sprite's unscaled width in units, so this local
                // scale makes the back layer backSize.x times that width before any parent scale
                // applies.
                scaleX = backSize.x * (size.x / scaleX) / (m_BackLayer.sprite.rect.width / m_BackLayer.sprite.pixelsPerUnit);
                scaleY = backSize.y * (size.y / scaleY) / (m_BackLayer.sprite.rect.height / m_BackLayer.sprite.pixelsPerUnit);

                m_BackLayer.transform.localScale = new Vector2(scaleX, scaleY);
            }

            m_Initialized = true;
        }

        void Update()
        {
            if (m_Initialized)
            {
                // Falls 3 units per second in local space. At or below m_HeightLimit it stops,
                // ends the back animation and reports the loss, and because m_Initialized is
                // cleared, this happens once.
                if (transform.localPosition.y > m_HeightLimit)
                {
                    m_Position = transform.localPosition;
                    m_Position.y -= Time.deltaTime * m_Speed;
                    transform.localPosition = m_Position;
                }
                else
                {
                    m_Initialized = false;
                    StopCoroutine(m_AnimBackCourotine);

                    if (OnLost != null)
                        OnLost.Invoke(this);
                }
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // Blocks and projectiles are ignored, so they neither pick it up nor remove it.
            if (other.GetComponent<ArkanoidBlock>() || other.GetComponent<ArkanoidProjectile>())
                return;

            if (other.GetComponent<ArkanoidPaddleRenderer>() || other.GetComponent<ArkanoidBall>())
            {
                if (m_Type != PowerUpType.None)
                {
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(new MG_PICK_POWERUP() { Type = m_Type });
                }
            }

            // Any other collider, not only the paddle or a ball, ends the animation and raises
            // OnPickedUp; only paddle and ball contacts dispatch the pick event, and a None type
            // never does.
            if (m_AnimBackCourotine != null)
                StopCoroutine(m_AnimBackCourotine);

            if (OnPickedUp != null)
                OnPickedUp.Invoke(this);
        }

        private void SetDefaults()
        {
            m_BackAnimatedSprite = new AnimatedSprite() { SpriteList = m_BackSprites, Delay = .05f };
            m_FrontLayer.sprite = m_MainSprite;
        }

        public void OnSpawn()
        {

        }

        public void OnDespawn()
        {
            OnLost.RemoveAllListeners();
            OnPickedUp.RemoveAllListeners();
        }

    }
}

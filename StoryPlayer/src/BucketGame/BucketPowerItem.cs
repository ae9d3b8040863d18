/*
 * Moves one pooled power-up down the play area. Initialize sets its sprites, collider, scale, fall
 * speed, spin and sideways sway, and Update then lowers it each frame until it reaches a height
 * limit. Touching the bucket paddle dispatches BucketPickedPower with its type and raises
 * OnPickedUp. Reaching the limit raises OnLost, and both paths stop the back-layer animation.
 * OnDespawn clears both listener lists, so a reused instance starts with no listeners.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FluxUnity;
using PoolingSystem;

namespace StoryPlayer.BucketGame
{
    public class BucketPowerItem : MonoBehaviour, IPoolObject
    {
        public enum PowerUpType
        {
            None = 0,
            Magnet,
            Shield,

            /// <summary>
            /// Count sits after the real types, so its value (3) equals the number of entries
            /// before it, None included.
            /// </summary>
            Count
        }

        public MyMonoEvent OnPickedUp;
        public MyMonoEvent OnLost;

        public bool Bad { get; private set; }
        [SerializeField] private Vector2 m_Position;
        [SerializeField] private SpriteRenderer m_FrontLayer;
        [SerializeField] private SpriteRenderer m_BackLayer;
        [SerializeField] private Sprite m_MainSprite;
        [SerializeField] private List<Sprite> m_BackSprites;

        private AnimatedSprite m_BackAnimatedSprite;
        private float m_HeightLimit;
        private bool m_Initialized = false;
        private float m_Speed;
        private float m_RotationSpeed;
        private float m_InitialX;
        private float m_MovementFuzzyness;
        private PowerUpType m_Type;

        private IEnumerator m_AnimBackCourotine;

        public virtual void Initialize(Transform parent, Vector2 size, Vector2 backSize, float fallSpeed,
            RandomValue rotSpeed, RandomValue movementFuzzyness, float heightLimit, Sprite mainSprite,
            AnimatedSprite backSprite, PowerUpType type)
        {
            // Restores the serialized back frames and front sprite first, so a null sprite
            // argument falls back to those.
            SetDefaults();

            m_Type = type;

            if (mainSprite != null)
            {
                m_FrontLayer.sprite = mainSprite;
            }

            if (backSprite != null)
            {
                m_BackAnimatedSprite = backSprite;
                // The collider fits the first back frame when one is given, and the front sprite
                // otherwise.
                this.gameObject.GetComponent<BoxCollider2D>().size = backSprite.SpriteList[0].bounds.size;
            }
            else
            {
                this.gameObject.GetComponent<BoxCollider2D>().size = m_FrontLayer.sprite.bounds.size;
            }

            m_AnimBackCourotine = AnimationUtils.Animate(m_BackLayer, m_BackAnimatedSprite);
            StartCoroutine(m_AnimBackCourotine);

            m_RotationSpeed = Random.Range(rotSpeed.Min, rotSpeed.Max);
            m_MovementFuzzyness = Random.Range(movementFuzzyness.Min, movementFuzzyness.Max);

            transform.SetParent(parent, false);

            m_HeightLimit = heightLimit;
            m_Speed = fallSpeed;
            // Scale is the wanted size over the front sprite's world size. A size of 1 with a 200
            // px sprite at 100 px per unit gives 0.5.
            var width = size.x / (m_FrontLayer.sprite.rect.width / m_FrontLayer.sprite.pixelsPerUnit);
            var height = size.y / (m_FrontLayer.sprite.rect.height / m_FrontLayer.sprite.pixelsPerUnit);
            transform.localScale = new Vector2(width, height);

            if (backSprite != null)
            {
                // size.x / width equals the front sprite's world width, so the back scale is
                // backSize times the front world width over the back world width. For example, 1.5
                // * 2 / 1 gives 3.
                width = backSize.x * (size.x / width) /
                        (m_BackLayer.sprite.rect.width / m_BackLayer.sprite.pixelsPerUnit);
                height = backSize.y * (size.y / height) /
                         (m_BackLayer.sprite.rect.height / m_BackLayer.sprite.pixelsPerUnit);
                m_BackLayer.transform.localScale = new Vector2(width, height);
            }

            m_Initialized = true;
            // The start X is taken after parenting and is the centre the sway moves around.
            m_InitialX = transform.localPosition.x;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            var paddle = other.GetComponent<BucketGamePaddleRenderer>();
            if (paddle != null)
            {
                FluxDispatcher<SPDispatcher>.Instance.Dispatch(new BucketPickedPower { Type = m_Type });
                StopCoroutine(m_AnimBackCourotine);
                OnPickedUp?.Invoke(this);
            }
        }

        private void Update()
        {
            if (m_Initialized)
            {
                if (transform.localPosition.y > m_HeightLimit)
                {
                    m_Position = transform.localPosition;
                    m_Position.y -= Time.deltaTime * m_Speed;
                    // X is the start X plus half the sine of height times the fuzziness, so it
                    // sways at most 0.5 units to each side. A fuzziness of 0 gives no sway.
                    m_Position.x = m_InitialX + Mathf.Sin(m_Position.y * m_MovementFuzzyness) / 2;

                    transform.localPosition = m_Position;
                }
                else
                {
                    // Clearing the flag stops Update from moving the item or raising OnLost again
                    // until the next Initialize.
                    m_Initialized = false;
                    StopCoroutine(m_AnimBackCourotine);
                    OnLost?.Invoke(this);
                }

                // Only the front layer spins, clockwise, at the speed drawn once in Initialize.
                m_FrontLayer.transform.Rotate(0, 0, -Time.deltaTime * m_RotationSpeed);
            }
        }

        private void SetDefaults()
        {
            // Rebuilt on each call with a 0.05 delay between frames.
            m_BackAnimatedSprite = new AnimatedSprite
            {
                SpriteList = m_BackSprites,
                Delay = 0.05f
            };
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

/*
 * Drives the Arkanoid ball. LoadAssets sizes and places it from the first frame of its animated
 * sprite, then starts the sprite animation. A left click launches it diagonally upward, and
 * Unity's physics callbacks decide how it reacts to blocks, the paddle, walls and the trigger that
 * loses it. Collisions adjust the Rigidbody2D velocity, play sounds through the ArkanoidStore
 * instance and spawn particle effects from the "Effects" pool. A lost ball dispatches
 * AK_LOST_BALL, and ResetPosition later puts it back, stopped, at its start height. LoadAssets
 * must run before ResetPosition, because it caches the components and the animation enumerator
 * that ResetPosition reuses.
 */
using System.Collections;
using UnityEngine;
using FluxUnity;
using PoolingSystem;

namespace StoryPlayer.Arkanoid
{
    public class ArkanoidBall : MonoBehaviour
    {
        /// <summary>
        /// True from launch until ResetPosition or LoadAssets clears it. While it is false, a left
        /// click launches the ball and paddle contacts are treated as wall contacts.
        /// </summary>
        public bool IsBallMoving { get; private set; }

        [SerializeField] private ParticleSystem m_BallTrailEffect;
        [SerializeField] private ParticleSystem m_BallStandartHit;
        [SerializeField] private ParticleSystem m_BallLostEffect;

        private SpriteRenderer m_SpriteRenderer;
        private CircleCollider2D m_Collider;
        private Rigidbody2D m_Rigidbody;
        private AnimatedSprite m_AnimatedSprite;
        private AudioClip m_ClipHitWall;
        private AudioClip m_ClipHitPaddle;
        private AudioClip m_ClipHitBlock;
        private AudioClip m_ClipFall;
        private AudioClip m_ClipLaunch;
        private Vector2 m_Direction;
        /// <summary>
        /// Y of the spawn position. ResetPosition forces every restart back to this height,
        /// whatever Y it is given.
        /// </summary>
        private float m_InitialHeight;
        /// <summary>
        /// Multiplies the paddle hit offset, so a larger value bends rebounds further sideways.
        /// </summary>
        private float m_DirectionModifier;
        private MinigameDifficulty m_Difficulty;

        private const float BALL_SPEED = 6.5f;
        private const float BALL_LAUNCH_FORCE = 4f;
        private const string POOL_EFFECTS = "Effects";

        /// <summary>
        /// The same enumerator is stopped when the ball is lost and started again in ResetPosition.
        /// </summary>
        private IEnumerator m_BallAnimCourotine;

        public void LoadAssets(AnimatedSprite sprite, Vector3 initialPosition, float radius, float directionModifier,
            MinigameDifficulty difficulty, AudioClip hitWallClip, AudioClip hitPaddleClip, AudioClip hitBlockClip,
            AudioClip fallClip, AudioClip launchBallClip, Gradient trailGradient)
        {
            m_SpriteRenderer = GetComponent<SpriteRenderer>();
            m_Collider = GetComponent<CircleCollider2D>();
            m_Rigidbody = GetComponent<Rigidbody2D>();

            m_ClipHitWall = hitWallClip;
            m_ClipHitPaddle = hitPaddleClip;
            m_ClipHitBlock = hitBlockClip;
            m_ClipFall = fallClip;
            m_ClipLaunch = launchBallClip;

            m_AnimatedSprite = sprite;
            var s = m_AnimatedSprite.SpriteList[0];
            // Scale is the wanted radius divided by the sprite's world size. For example, a radius
            // of 0.5 with a 100 px wide sprite at 100 px per unit gives an X scale of 0.5.
            var width = radius / (s.rect.width / s.pixelsPerUnit);
            var height = radius / (s.rect.height / s.pixelsPerUnit);
            transform.localScale = new Vector2(width, height);
            transform.localPosition = initialPosition;
            m_InitialHeight = initialPosition.y;

            // The collider radius is in local units, so half the unscaled sprite width keeps it
            // matched to the scaled sprite.
            m_Collider.radius = s.bounds.size.x * 0.5f;
            m_DirectionModifier = directionModifier;

            m_Rigidbody.velocity = Vector2.zero;
            m_Direction = Vector2.zero;

            // ParticleSystem module accessors write through to the system, so changing this local
            // copy changes the trail's colour over lifetime.
            var colorOverLifetime = m_BallTrailEffect.colorOverLifetime;
            colorOverLifetime.enabled = true;
            colorOverLifetime.color = trailGradient;

            IsBallMoving = false;
            m_Difficulty = difficulty;

            m_BallAnimCourotine = AnimationUtils.Animate(m_SpriteRenderer, m_AnimatedSprite);
            StartCoroutine(m_BallAnimCourotine);
        }

        public void ResetPosition(Vector3 startPos, bool isActive = true)
        {
            IsBallMoving = false;
            m_Rigidbody.velocity = Vector2.zero;
            m_Direction = Vector2.zero;
            // Only X and Z come from the caller; height always returns to the spawn height.
            startPos.y = m_InitialHeight;
            transform.localPosition = startPos;
            gameObject.SetActive(isActive);
            // Resumes the sprite animation that was stopped when the ball was lost.
            StartCoroutine(m_BallAnimCourotine);
        }

        public void ToggleEnabled(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0) && !IsBallMoving)
            {
                LaunchBall();
            }
        }

        private void LaunchBall()
        {
            IsBallMoving = true;

            // Mathf.Sign gives +1 or -1, picking left or right at random, so the direction is (±1,
            // 1), a 45 degree launch. With difficulty 2 the velocity becomes (±6, 6).
            var sign = (int)Mathf.Sign(Random.Range(-1f, 1f));
            m_Direction = new Vector2(sign, 1f);
            m_Rigidbody.velocity = m_Direction * (BALL_LAUNCH_FORCE + (int)m_Difficulty);
            FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance.PlayOneShot(m_ClipLaunch);
            m_BallTrailEffect.Play();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Power-ups and projectiles pass through without effect. Any other trigger contact
            // counts as losing the ball.
            if (other.GetComponent<ArkanoidPowerUp>() || other.GetComponent<ArkanoidProjectile>()) return;

            m_BallTrailEffect.Stop();
            StopCoroutine(m_BallAnimCourotine);

            var effect = PoolManager.Pools[POOL_EFFECTS]
                .SpawnForDuration(m_BallLostEffect, m_BallLostEffect.main.duration);
            effect.transform.position = transform.position;

            FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance.PlayOneShot(m_ClipFall);
            // Listeners react through the dispatcher; the ball's velocity is left unchanged here.
            FluxDispatcher<SPDispatcher>.Instance.Dispatch(new AK_LOST_BALL());
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            var block = collision.gameObject.GetComponent<ArkanoidBlock>();
            if (block != null)
            {
                // Indestructible blocks behave as walls: nudge, wall sound and hit particles, no
                // damage.
                if (block.IsIndestructible)
                    HandleWallCollision(collision);
                else
                    HandleBlockCollision(block);
                return;
            }

            var paddle = collision.gameObject.GetComponent<ArkanoidPaddleRenderer>();
            // If the ball has not been launched, paddle contact falls through to the wall handling
            // below.
            if (paddle != null && IsBallMoving)
            {
                HandlePaddleCollision(collision.gameObject);
                return;
            }

            HandleWallCollision(collision);
        }

        private void HandleWallCollision(Collision2D collision)
        {
            ReflectTrajectory();
            FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance.PlayOneShot(m_ClipHitWall);

            // The hit effect is placed at the first contact point.
            PlayEffectAtCollision(m_BallStandartHit, collision.contacts[0].point);
        }

        private void HandlePaddleCollision(GameObject paddle)
        {
            // Contacts at or below the paddle's centre are ignored, leaving the physics bounce
            // unchanged.
            if (transform.position.y <= paddle.transform.position.y) return; // Fixino shaking ball

            var width = paddle.GetComponent<SpriteRenderer>().sprite.bounds.size.x;
            // Offset from the paddle centre as a fraction of the paddle's sprite width, roughly
            // -0.5 to 0.5 across its face. Hitting 0.5 units right of centre on a 2 unit paddle
            // gives 0.25; with a modifier of 4 the direction is (1, 1) before normalising.
            var x = (transform.position.x - paddle.transform.position.x) / width;

            m_Direction = new Vector2(x * m_DirectionModifier, 1);
            m_Direction.Normalize();

            // m_Direction was just normalised, so its magnitude is 1 and the clamp returns its
            // lower bound. Each paddle hit therefore sets the speed to BALL_SPEED.
            var speed = Mathf.Clamp(m_Direction.magnitude, BALL_SPEED, BALL_SPEED + (int)m_Difficulty);
            m_Rigidbody.velocity = m_Direction * speed;

            FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance.PlayOneShot(m_ClipHitPaddle);
        }

        private void HandleBlockCollision(ArkanoidBlock block)
        {
            // DamageBlock may already pass the block to the table's OnBlockDestroyed before the
            // sound below plays.
            block.DamageBlock();
            ReflectTrajectory();
            // The block's flag was checked before this call, so here it only picks between the two
            // clips.
            FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance.PlayOneShot(block.IsIndestructible ? m_ClipHitWall : m_ClipHitBlock);

        }

        /// <summary>
        /// Does not mirror the velocity; the physics bounce does that. It only lifts
        /// near-horizontal motion. Vector2.Angle is unsigned (0 to 180), so under 15 or over 160
        /// degrees means nearly flat in either direction. For example, (6, -0.5) is about 4.8
        /// degrees and becomes (6, 4.5).
        /// </summary>
        private void ReflectTrajectory()
        {
            var angle = Vector2.Angle(m_Rigidbody.velocity, Vector2.right);

            if (angle < 15 || angle > 160)
            {
                var vel = m_Rigidbody.velocity;
                vel.y += 5;
                m_Rigidbody.velocity = vel;
            }
        }

        private void PlayEffectAtCollision(ParticleSystem pSystem, Vector3 point)
        {
            var particle = PoolManager.Pools[POOL_EFFECTS].SpawnForDuration(pSystem, pSystem.main.duration);
            particle.transform.position = new Vector3(point.x, point.y, transform.position.z);
            // Stop then Play restarts a pooled system from its beginning, even if it was reused
            // while still playing.
            particle.Stop();
            particle.Play();
        }
    }
}

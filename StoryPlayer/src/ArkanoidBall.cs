/*
 * Drives the Arkanoid ball. LoadAssets must run first: it sets the sprite, size, collider, speed,
 * sounds and effects, and caches the components that Update and the collision handlers use. The
 * ball rests until the first mouse press gives it an upward velocity. After that, Update rescales
 * whatever velocity physics produces to Speed every frame, so bounces and paddle nudges only
 * change its direction. Entering any trigger reports a lost ball through the Flux dispatcher, and
 * ResetPosition arms the launch again.
 */
using DG.Tweening;
using UnityEngine;
using StoryPlayerFlux;

namespace StoryPlayer
{
    //
    ///  Starts the ball drifting to a random direction and
    ///  keeps it at a constant velocity while in screen.
    /// 
    public class ArkanoidBall : MonoBehaviour
    {
        //
        ///  Units per second.
        /// 
        public float Speed = 1f;
        //
        ///  Particle system played where the ball hits a paddle or a wall.
        /// 
        public ParticleSystem OtherHitParticleSystem;
        //
        ///  Particle system played where the ball hits a block.
        /// 
        public ParticleSystem BlockHitParticleSystem;

        private SpriteRenderer _SpriteRenderer;
        private AudioSource _AudioSource;

        private CircleCollider2D _Collider;
        private Rigidbody2D _Rigidbody;

        private AudioClip _SoundHitBlock;
        private AudioClip _SoundHitWall;
        private AudioClip _SoundHitPaddle;
        private AudioClip _SoundLaunched;
        private AudioClip _SoundFall;

        /// <summary>
        /// False until the ball has been launched by a click or has touched the paddle; while it is
        /// false, a mouse press launches the ball.
        /// </summary>
        private bool _Touched;
        /// <summary>
        /// World y above which near-horizontal bounces are steepened in OnCollisionEnter2D.
        /// </summary>
        private float _LimitHeight;
        /// <summary>
        /// Degrees per second of the roll rotation applied in Update.
        /// </summary>
        private float _RotationSpeed;

        void Start()
        {
            if (_AudioSource == null)
            {
                _AudioSource = GetComponent<AudioSource>();
            }
        }

        public void LoadAssets(Sprite sprite, Vector3 startPos, float radius, float rotSpeed, float limitHeight,
            MinigameDifficulty difficulty, AudioClip soundHit, AudioClip soundFall, ParticleSystem TrailParticleSystem,
            ParticleSystem BlockHitParticleSystem, ParticleSystem OtherHitParticleSystem, AudioClip HitPaddleClip,
            AudioClip HitWallClip, AudioClip LaunchedClip)
        {
            if (_SpriteRenderer == null)
            {
                _SpriteRenderer = GetComponent<SpriteRenderer>();
            }

            _SoundHitBlock = soundHit;
            _SoundFall = soundFall;

            //
            // Swap the sprite and resize it to the desired radius
            //
            _SpriteRenderer.sprite = sprite;
            _LimitHeight = limitHeight;
            _RotationSpeed = rotSpeed;
            // Scaling makes the sprite's world size equal to radius on each axis. A 128-pixel
            // sprite at 100 pixels per unit is 1.28 units wide, so a radius of 0.64 gives a scale
            // of 0.5.
            float rescaleX = radius / (_SpriteRenderer.sprite.rect.width / _SpriteRenderer.sprite.pixelsPerUnit);
            float rescaleY = radius / (_SpriteRenderer.sprite.rect.height / _SpriteRenderer.sprite.pixelsPerUnit);
            transform.localScale = new Vector2(rescaleX, rescaleY);

            //
            // Place the ball at its start position
            //
            transform.localPosition = startPos;

            //
            // Update the collider based on the new size
            //
            if (_Collider == null)
            {
                _Collider = GetComponent<CircleCollider2D>();
            }

            // Sprite bounds are in unscaled local space, so half their width gives a circle that
            // fits the sprite and scales with the transform. In the example above, 0.64 local
            // units becomes 0.32 in world space.
            _Collider.radius = _SpriteRenderer.sprite.bounds.size.x * 0.5f;

            //
            // Get the rigidbody component for movement
            //
            if (_Rigidbody == null)
            {
                _Rigidbody = GetComponent<Rigidbody2D>();
            }

            // Speed starts at seven and rises by two per difficulty step: an enum value of 2 gives
            // 11.
            Speed = 7 + ((int) difficulty * 2);

            //
            // Initialize Trail particle system
            //
            if (TrailParticleSystem != null)
            {
                // Parenting without keeping world position, then zeroing the local position, makes
                // the trail follow the ball's centre.
                TrailParticleSystem.transform.SetParent(transform, false);
                TrailParticleSystem.transform.localPosition = Vector3.zero;
            }

            //
            // Initialize Hit particle system
            //
            this.BlockHitParticleSystem = BlockHitParticleSystem;

            //
            // Initialize Other Hit particle system
            //
            this.OtherHitParticleSystem = OtherHitParticleSystem;

            //
            // Set the game sounds
            //
            _SoundHitWall = HitWallClip;
            _SoundHitPaddle = HitPaddleClip;
            _SoundLaunched = LaunchedClip;
        }

        public void ResetPosition(Vector3 startPos, bool isActive = true)
        {
            // Clearing this lets the next mouse press in Update launch the ball again.
            _Touched = false;

            transform.localPosition = startPos;
            gameObject.SetActive(isActive);
        }

        void Update()
        {
            //
            // Keep constant velocity along drift direction
            //
            if (_Rigidbody != null)
            {
                // Only the direction of the physics velocity is kept; its length is forced to
                // Speed every frame. A zero velocity normalizes to zero, so the ball stays at rest
                // until it is launched.
                _Rigidbody.velocity = Speed * _Rigidbody.velocity.normalized;
            }

            //
            // Avoid being pushed via physics
            //
            Vector3 position = transform.localPosition;
            position.z = 0;
            transform.localPosition = position;

            //
            // Rotate to roll effect
            //
            transform.Rotate(0, 0, Time.deltaTime * _RotationSpeed);

            //
            // Start the drifting
            //
            if (!_Touched && Input.GetMouseButtonDown(0))
            {
                // The launch vector points upward with x between -0.4 and 0.4, so it is at most
                // about 22 degrees from vertical. Its length does not matter because the next
                // Update scales it to Speed.
                _Rigidbody.velocity = new Vector2(Random.Range(-0.4f, 0.4f), 1);
                _Touched = true;

                PlayClip(_SoundLaunched);
            }
        }

        public void ToggleEnabled(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // Any trigger the ball enters counts as losing it; listeners receive AK_LOST_BALL with
            // no payload.
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.AK_LOST_BALL, null));

            PlayClip(_SoundFall);
        }

        void OnCollisionEnter2D(Collision2D coll)
        {
            ArkanoidBlock block = coll.gameObject.GetComponent<ArkanoidBlock>();
            if (block != null)
            {
                block.Hit();
                if (BlockHitParticleSystem != null)
                {
                    Vector2 position = coll.contacts[0].point;
                    BlockHitParticleSystem.transform.position = new Vector3(position.x, position.y,
                        BlockHitParticleSystem.transform.position.z);
                    BlockHitParticleSystem.Stop();
                    BlockHitParticleSystem.Play();
                }

                PlayClip(_SoundHitBlock);
            }
            else
            {
                ArkanoidPaddleRenderer paddle = coll.gameObject.GetComponent<ArkanoidPaddleRenderer>();
                //
                // Tweak the direction based on how much the paddle moved
                //
                if (paddle != null)
                {
                    // A paddle touch also counts as launched, so a later click does not relaunch
                    // the ball.
                    _Touched = true;
                    Vector2 velocity = _Rigidbody.velocity;
                    // The paddle's movement, scaled by 50, is added before Update renormalizes, so
                    // it only bends the direction. For example, a Delta.x of 0.1 adds 5 to x.
                    velocity.x += paddle.Delta.x * 50;
                    velocity.y += paddle.Delta.y * 50;
                    _Rigidbody.velocity = velocity;

                    PlayClip(_SoundHitPaddle);
                }
                else
                {
                    PlayClip(_SoundHitWall);
                }

                if (OtherHitParticleSystem != null)
                {
                    Vector2 position = coll.contacts[0].point;
                    OtherHitParticleSystem.transform.position = new Vector3(position.x, position.y,
                        OtherHitParticleSystem.transform.position.z);
                    OtherHitParticleSystem.Emit(1);
                }
            }

            //
            // Avoiding straight horizontal direction
            //
            if (transform.position.y > _LimitHeight)
            {
                // Vector2.Angle returns 0 to 180 degrees, so under 20 or over 160 means the ball
                // is within 20 degrees of horizontal in either direction. Adding 5 to y tilts it
                // upward, and Update then restores the speed. For example, a velocity of (11, 1)
                // is about 5 degrees and becomes (11, 6), about 29 degrees.
                float angle = Vector2.Angle(_Rigidbody.velocity, Vector2.right);
                if (angle < 20 || angle > 160)
                {
                    Vector2 velocity = _Rigidbody.velocity;
                    velocity.y += 5;
                    _Rigidbody.velocity = velocity;
                }
            }
        }

        private void PlayClip(AudioClip clip)
        {
            // Missing clips are skipped, so every sound passed to LoadAssets is optional.
            if (clip == null)
            {
                return;
            }

            _AudioSource.PlayOneShot(clip);
        }
    }

}

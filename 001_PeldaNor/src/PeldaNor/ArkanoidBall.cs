/*
 * Physics ball. LoadAssets sizes the sprite and collider and gives the ball a random launch
 * direction, and Update holds its speed constant. Hitting a block calls that block's Hit. Entering
 * any trigger dispatches AK_LOST_BALL so the store can decide what happens next.
 */
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// Ball responsible for checking collision and triggering block destruction on collision point of impact.
    /// </summary>
    public class ArkanoidBall : MonoBehaviour
    {
        public float BallRadius = 0.25f;

        public float Speed = 1.0f;

        private SpriteRenderer _SpriteRenderer;

        private AudioSource _AudioSource;

        private CircleCollider2D _Collider;

        private Rigidbody2D _Rigidbody;

        #region Lifecycle

        private void Start()
        {
            if(_AudioSource == null)
            {
                _AudioSource = GetComponent<AudioSource>();
            }
        }

        public void LoadAssets(Sprite sprite, Vector3 startPos)
        {
            if (_SpriteRenderer == null)
            {
                _SpriteRenderer = GetComponent<SpriteRenderer>();
            }
            
            _SpriteRenderer.sprite = sprite;

            // Divides BallRadius by the sprite's width in world units, so the rendered width
            // equals BallRadius; e.g. a 64 px sprite at 100 pixels per unit is 0.64 units wide,
            // giving a scale of 0.25 / 0.64 ≈ 0.39.
            float w = BallRadius / (_SpriteRenderer.sprite.rect.width / _SpriteRenderer.sprite.pixelsPerUnit);
            float h = BallRadius / (_SpriteRenderer.sprite.rect.height / _SpriteRenderer.sprite.pixelsPerUnit);
            Vector2 scale = new Vector2(w, h);

            transform.localScale = scale;
            transform.position = startPos;

            if (_Collider == null)
            {
                _Collider = GetComponent<CircleCollider2D>();
            }

            // Sprite bounds are in local space, so after the transform scale the collider radius
            // is half the rendered width.
            _Collider.radius = _SpriteRenderer.sprite.bounds.size.x * 0.5f;

            if (_Rigidbody == null)
            {
                _Rigidbody = GetComponent<Rigidbody2D>();
            }

            // Both components are positive, so every launch heads up and to the right; only the
            // direction matters because Update rescales the velocity to Speed.
            _Rigidbody.velocity = new Vector2(Random.Range(0.3f, 0.6f), Random.Range(0.3f, 0.6f));
        }

        public void ResetPosition(Vector3 startPos)
        {
            transform.position = startPos;

            _Rigidbody.velocity = new Vector2(Random.Range(0.3f, 0.6f), Random.Range(0.3f, 0.6f));
        }

        private void Update()
        {
            if(_Rigidbody != null)
            {
                // Renormalizing every frame keeps the ball at Speed whatever the physics bounces
                // did to the velocity.
                _Rigidbody.velocity = Speed * _Rigidbody.velocity.normalized;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Any trigger collider counts as losing the ball; the action carries no payload.
            Flux.FluxDispatcher.Instance.Dispatch(new Flux.FluxAction(Flux.FluxActionType.AK_LOST_BALL, null));
        }

        private void OnCollisionEnter2D(Collision2D coll) 
        {  
            ArkanoidBlock block = coll.gameObject.GetComponent<ArkanoidBlock>();
            if (block != null)
            {
                block.Hit();
            }
        }
        #endregion

        #region Private Methods

        private void PlayClip(AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }

            _AudioSource.clip = clip;
            _AudioSource.Play();
        }

        #endregion
    }
}

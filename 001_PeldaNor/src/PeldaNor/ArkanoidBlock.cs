/*
 * Breakable brick. Init sets its sprite, sizes its box collider to the sprite and records the
 * owning table renderer. Hit, called by the ball on collision, hands the block back to that owner
 * for recycling and scoring.
 */
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// Block responsible for triggering destruction to level.
    /// </summary>
    public class ArkanoidBlock : MonoBehaviour
    {
        private SpriteRenderer _SpriteRenderer;

        private BoxCollider2D _Collider;

        private ArkanoidTableRenderer _Owner;

        #region Lifecycle
        private void Start()
        {
            
        }

        #endregion

        #region Public Methods

        public void Init(Sprite blockSprite, ArkanoidTableRenderer owner)
        {
            _Owner = owner;

            if(_SpriteRenderer == null)
            {
                _SpriteRenderer = GetComponent<SpriteRenderer>();
            }

            _SpriteRenderer.sprite = blockSprite;

            if(_Collider == null)
            {
                _Collider = GetComponent<BoxCollider2D>();
            }

            // Collider size comes from local sprite bounds, so it follows whatever scale the table
            // applies to the block.
            _Collider.size = _SpriteRenderer.sprite.bounds.size;

        }

        public void Hit()
        {
            _Owner.OnBlockHit(this);
        }

        #endregion

        #region Private Methods

        private void Update()
        {

        }

        #endregion

    }
}

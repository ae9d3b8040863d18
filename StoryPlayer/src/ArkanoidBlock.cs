/*
 * Sets up one block's sprite, tint, optional front layer and collider in Init, and passes ball
 * hits on to the owning table through Hit. When asked to flash, the block waits a random 4 to 50
 * seconds, then uses DOTween to move the material's _AddColor out and back over 0.6 seconds. When
 * that sequence completes, it schedules the next flash.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace StoryPlayer
{
    //
    ///  Renders and reports a block used in Arkanoid games.
    /// 
    public class ArkanoidBlock : MonoBehaviour
    {
        public SpriteRenderer FrontLayer;

        private SpriteRenderer _SpriteRenderer;
        private BoxCollider2D _Collider;

        /// <summary>
        /// White with zero alpha; the flash tweens _AddColor to this and then back to Color.clear,
        /// which is all zeros.
        /// </summary>
        private Color _FlashColor = new Color(1f, 1f, 1f, 0f);
        private Color _NoFlashColor = Color.clear;

        private ArkanoidTableRenderer _Owner;

        void Start()
        {
        }

        public void Init(Sprite blockSprite, Color blockColor, Sprite frontLayer, ArkanoidTableRenderer owner, bool ShouldFlash)
        {
            _Owner = owner;

            if (_SpriteRenderer == null)
            {
                _SpriteRenderer = GetComponent<SpriteRenderer>();
            }

            _SpriteRenderer.sprite = blockSprite;
            _SpriteRenderer.color = blockColor;

            if (frontLayer == null)
            {
                FrontLayer.enabled = false;
            }
            else
            {
                FrontLayer.sprite = frontLayer;
            }

            if (_Collider == null)
            {
                _Collider = GetComponent<BoxCollider2D>();
            }

            // Sprite bounds are in local units, so the box matches the sprite at whatever scale
            // the block has.
            _Collider.size = blockSprite.bounds.size;

            if (ShouldFlash)
            {
                Invoke("Flash", NextFlashWaitTime);
            }
        }

        public void Hit()
        {
            _Owner.OnBlockHit(this);
        }

        // Update is called once per frame
        void Update()
        {
        }

        private void Flash()
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(_SpriteRenderer.material.DOColor(_FlashColor, "_AddColor", 0.3f));
            seq.Append(_SpriteRenderer.material.DOColor(_NoFlashColor, "_AddColor", 0.3f));
            seq.OnComplete(() => Invoke("Flash", NextFlashWaitTime));
        }

        float NextFlashWaitTime
        {
            get { return UnityEngine.Random.Range(4f, 50f); }
        }
    }
}

/*
 * Holds one Arkanoid brick. Initialize applies its sprite, colour, health, indestructible flag and
 * optional front layer from an ArkanoidBlockInfo. DamageBlock, called by the ball on contact,
 * lowers health, flashes the material with a DOTween sequence, and hands the block to its table
 * once health runs out. The flash tween is killed whenever the block is disabled or destroyed.
 */
using UnityEngine;
using DG.Tweening;

namespace StoryPlayer.Arkanoid
{
    public class ArkanoidBlock : MonoBehaviour
    {
        public bool IsIndestructible { get; private set; }
        public SpriteRenderer FrontLayer;

        private ArkanoidTableRenderer m_Parent;

        private SpriteRenderer m_SpriteRenderer;
        private BoxCollider2D m_Collider;
        private Sprite m_DamagedSprite;
        private int m_HealthPoints;
        private Sequence m_FlashSequence;

        /// <summary>
        /// The flash tweens the material's "_AddColor" to this colour and then to clear, taking 0.3
        /// s for each step.
        /// </summary>
        private readonly Color m_FlashColor = new Color(1f, 1f, 1f, 0f);
        private readonly Color m_NoFlashColor = Color.clear;

        private void OnDisable()
        {
            if (m_FlashSequence != null) m_FlashSequence.Kill();
        }

        private void OnDestroy()
        {
            if (m_FlashSequence != null) m_FlashSequence.Kill();
        }

        public void Initialize(ArkanoidTableRenderer owner, ArkanoidBlockInfo blockInfo)
        {
            m_Parent = owner;

            m_SpriteRenderer = GetComponent<SpriteRenderer>();
            m_Collider = GetComponent<BoxCollider2D>();

            m_SpriteRenderer.sprite = blockInfo.BlockImage;
            m_DamagedSprite = blockInfo.DamagedImage;
            m_SpriteRenderer.color = blockInfo.BlockColor;
            // Health is kept within 1 to 5, so 0 becomes 1 and 9 becomes 5.
            m_HealthPoints = Mathf.Clamp(blockInfo.Health, 1, 5);
            IsIndestructible = blockInfo.Indestructible;

            if (blockInfo.FrontLayer == null)
            {
                FrontLayer.enabled = false;
            }
            else
            {
                FrontLayer.sprite = blockInfo.FrontLayer;
            }

            // The collider matches the unscaled bounds of the main sprite.
            m_Collider.size = blockInfo.BlockImage.bounds.size;
        }

        public void DamageBlock()
        {
            if (IsIndestructible) return;

            m_HealthPoints--;

            // The damaged sprite replaces the normal one on the first hit and stays.
            if (m_DamagedSprite != null) m_SpriteRenderer.sprite = m_DamagedSprite;

            if (m_HealthPoints <= 0)
            {
                m_FlashSequence.Kill();
                m_Parent.OnBlockDestroyed(this);
            }
            else
            {
                Flash();
            }
        }

        private void Flash()
        {
            // A running flash is killed first, so rapid hits restart the flash rather than
            // stacking tweens.
            if (m_FlashSequence != null) m_FlashSequence.Kill();
            m_FlashSequence = DOTween.Sequence();
            m_FlashSequence.Append(m_SpriteRenderer.material.DOColor(m_FlashColor, "_AddColor", 0.3f));
            m_FlashSequence.Append(m_SpriteRenderer.material.DOColor(m_NoFlashColor, "_AddColor", 0.3f));
        }
    }
}

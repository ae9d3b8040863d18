/*
 * An abstract colored bubble whose Init passes MorphColor to the base instead of the requested
 * color. Its removal always plays the destroy sound before bursting.
 */
using UnityEngine;

namespace PeldaNor
{
    public abstract class BaseMorphBubble : ColoredBubble
    {
        public Color MorphColor;

        public override void Init(Hex parent, Color color, Vector2 pos)
        {
            // Set before base.Init so the flag is already in place during the base setup.
            m_IgnoreDisable = true;
            base.Init(parent, MorphColor, pos);
        }

        public override void Recycle(ExplosionType exp)
        {
            PlayAudio(OnDestroyAudio);
            SetState(BubbleState.DESTROYED);
            m_Animator.SetTrigger("Burst");
            StartCoroutine(EndRecycle());
        }
    }
}

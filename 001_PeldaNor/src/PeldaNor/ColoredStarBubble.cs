/*
 * A colored bubble whose special action spawns a star trail at its own position and sends the
 * trail to the store's current star position. Removal mirrors the bomb bubble: the destroy sound
 * plays only when unattached, then the bubble bursts and recycles.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    public class ColoredStarBubble : ColoredBubble
    {
        public override BubbleItemType Type
        {
            get { return BubbleItemType.COLORED_STAR; }
        }
        
        
        protected override string TriggerName
        {
            get { return "Bubble_star"; }
        }

        public override void Initialize()
        {
            base.Initialize();
            m_IgnoreDisable = true;
        }

        public override void DoSpecial()
        {
            PlayAudio(OnSpecialAudio);
            var handler = ObjectFactory.Instance.CreateStarTrail();
            // The trail is parented to the main camera's parent with worldPositionStays false. Its
            // local position is then computed by converting the bubble's world position into that
            // parent's local space.
            var baseBubblezorTransform = Camera.main.transform.parent;
            handler.transform.SetParent(baseBubblezorTransform, false);
            handler.transform.localPosition = baseBubblezorTransform.InverseTransformPoint(transform.position);
            handler.MoveTo(FluxBaseMonoBehaviourStore<BubblezorStore>.Instance.GetCurrentStarPosition());
        }

        public override void Recycle(ExplosionType exp)
        {
            if (Hex == null)
            {
                PlayAudio(OnDestroyAudio);
            }
            SetState(BubbleState.DESTROYED);
            m_Animator.SetTrigger("Burst");
            StartCoroutine(EndRecycle());
        }
    }
}

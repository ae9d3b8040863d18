/*
 * A colored bubble whose special action plays its special sound and dispatches a BombExplodedEvent
 * naming itself, so the event's handlers decide what the blast affects. Removal bursts it and
 * recycles through a coroutine.
 */
using UnityEngine;
using FluxUnity;

namespace PeldaNor
{
    public class ColoredBombBubble : ColoredBubble
    {
        public override BubbleItemType Type
        {
            get { return BubbleItemType.COLORED_BOMB; }
        }
        
        protected override string TriggerName
        {
            get { return "Bubble_bomb"; }
        }

        
        public override void Initialize()
        {
            base.Initialize();
            m_IgnoreDisable = true;
        }

        public override void DoSpecial()
        {
            PlayAudio(OnSpecialAudio);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new BombExplodedEvent {Exploder = this });
        }

        public override void Recycle(ExplosionType exp)
        {
            // The destroy sound plays only when the bubble has no grid cell; a bomb still bound to
            // a cell skips it.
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

/*
 * A barrier bubble that starts with one hit and is either fixed to a grid cell or left waiting
 * when it has no cell. When it touches another item while moving, it freezes and announces the
 * contact. When removed, it plays its destroy sound, bursts, and finishes recycling in a
 * coroutine.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    public class BarrierBubble : BaseBubblezorItem
    {
        public override BubbleItemType Type
        {
            get { return BubbleItemType.BARRIER; }
        }

        public int Hits { get; protected set; }

        protected override string TriggerName
        {
            get { return "Bubble_block"; }
        }


        public void Init(Hex parent, Vector2 pos)
        {
            Initialize();
            Hits = 1;
            BindItemToHex(parent, pos);
            // A null parent means there is no grid cell to hold the bubble, so it waits instead of
            // being fixed.
            if (parent != null)
            {
                SetState(BubbleState.FIXED);
            }
            else
            {
                SetState(BubbleState.WAITING);
            }
        }

        private void Start()
        {
            Initialize();
        }

        public override void OnAdd(IBubblezorItem item)
        {
            // Only a moving bubble reacts. Switching to FIXED first means a repeated contact won't
            // dispatch the add event again.
            if (State == BubbleState.MOVING)
            {
                SetState(BubbleState.FIXED);
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new BubbleAddEvent {Toucher = this, Touched = item});
            }
        }

        public override void DoSpecial()
        {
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

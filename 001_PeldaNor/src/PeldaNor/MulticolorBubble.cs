/*
 * A bubble the board counts in every colour's group. Init either places it on a hex or leaves it
 * waiting to be fired. A moving one fixes itself on its first contact and reports it through a
 * BubbleAddEvent.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// A bubble of every colour: the board counts it in the group of each colour around it.
    /// </summary>
    public class MulticolorBubble : BaseBubblezorItem
    {
        public override BubbleItemType Type
        {
            get { return BubbleItemType.MULTICOLOR; }
        }

        protected override string TriggerName
        {
            get { return "Bubble_multicolor"; }
        }

        public void Init(Hex parent, Vector2 pos)
        {
            Initialize();
            m_IgnoreDisable = true;
            BindItemToHex(parent, pos);
            // With no parent hex it is not on the board yet, so it waits as the next shot.
            SetState(parent != null ? BubbleState.FIXED : BubbleState.WAITING);
        }

        private void Start()
        {
            Initialize();
        }

        public override void OnAdd(IBubblezorItem item)
        {
            // Only a bubble in flight reacts, so a touch on a fixed one does nothing here.
            if (State == BubbleState.MOVING)
            {
                SetState(BubbleState.FIXED);
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new BubbleAddEvent { Toucher = this, Touched = item });
            }
        }

        public override void DoSpecial()
        {
            PlayAudio(OnSpecialAudio);
        }
    }
}

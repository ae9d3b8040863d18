/*
 * The basic colored bubble, whose color is stored on its sprite renderer. Init applies a color and
 * then either fixes the bubble to a grid cell or leaves it waiting. A contact while moving freezes
 * it and dispatches a BubbleAddEvent. Bomb, star and morph bubbles build on it by overriding
 * Initialize, DoSpecial or Recycle.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor
{
    public class ColoredBubble : BaseBubblezorItem
    {
        public override BubbleItemType Type
        {
            get { return BubbleItemType.COLORED; }
        }

        /// <summary>
        /// Reads straight from the renderer, so any change made by Init or OverrideColor is visible
        /// at once.
        /// </summary>
        public Color Color
        {
            get { return SRenderer.color; }
        }

        protected override string TriggerName
        {
            get { return "Bubble_standby"; }
        }

        public virtual void Init(Hex parent, Color color, Vector2 pos)
        {
            Initialize();
            SRenderer.color = color;
            BindItemToHex(parent, pos);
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
            // Only a moving bubble reacts. Setting FIXED before dispatching means a second contact
            // won't fire another add event.
            if (State == BubbleState.MOVING)
            {
                SetState(BubbleState.FIXED);
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new BubbleAddEvent {Toucher = this, Touched = item});
            }
        }

        /// <summary>
        /// Virtual so subclasses can change how a color override is applied.
        /// </summary>
        public virtual void OverrideColor(Color color)
        {
            SRenderer.color = color;
        }

        public override void DoSpecial()
        {
        }
    }
}

using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// A further cell of a goal that spans several cells; it goes with the goal when the goal is
    /// freed, and a pop beside it frees the goal as well.
    /// </summary>
    public class GoalHolderBubble : BaseBubblezorItem
    {
        public override BubbleItemType Type
        {
            get { return BubbleItemType.GOAL_HOLDER; }
        }

        protected override string TriggerName
        {
            get { return "Bubble_goal_holder"; }
        }

        public void Init(Hex parent, Vector2 pos)
        {
            Initialize();
            BindItemToHex(parent, pos);
            SetState(BubbleState.FIXED);
        }

        public override void OnAdd(IBubblezorItem item)
        {
        }

        public override void DoSpecial()
        {
        }
    }
}

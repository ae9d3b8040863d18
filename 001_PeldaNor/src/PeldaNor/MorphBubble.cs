namespace PeldaNor
{
    /// <summary>
    /// Fired in MorphColor, it takes the colour of the coloured bubble it lands on before it
    /// locks in, so it always joins that bubble's group.
    /// </summary>
    public class MorphBubble : BaseMorphBubble
    {
        public override BubbleItemType Type
        {
            get { return BubbleItemType.MORPH; }
        }

        protected override string TriggerName
        {
            get { return "Bubble_morph"; }
        }

        public override void OnAdd(IBubblezorItem item)
        {
            if (State == BubbleState.MOVING && item is ColoredBubble)
            {
                OverrideColor((item as ColoredBubble).Color);
            }
            base.OnAdd(item);
        }
    }
}

namespace PeldaNor
{
    /// <summary>
    /// What the board and the bubble events know of an item on or above the grid.
    /// </summary>
    public interface IBubblezorItem
    {
        BubbleItemType Type { get; }
        BubbleState State { get; }
        Hex Hex { get; }

        /// <summary>Called on the item in flight with the item it touched.</summary>
        void OnAdd(IBubblezorItem item);

        /// <summary>The item's own effect when it pops (bomb blast, star trail, goal reached).</summary>
        void DoSpecial();

        void Recycle(ExplosionType exp);
    }
}

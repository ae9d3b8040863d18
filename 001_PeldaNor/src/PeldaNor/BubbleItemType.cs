namespace PeldaNor
{
    public enum BubbleItemType
    {
        BARRIER,
        COLORED,
        COLORED_BOMB,
        COLORED_STAR,
        GOAL,
        GOAL_HOLDER,
        MORPH,
        MULTICOLOR
    }

    public enum BubbleState
    {
        WAITING,
        MOVING,
        FIXED,
        DESTROYED
    }

    /// <summary>
    /// Why an item leaves the board: matched, blown up by a bomb, or fallen after losing its hold.
    /// </summary>
    public enum ExplosionType
    {
        MATCH,
        BOMB,
        DISCONNECT
    }
}

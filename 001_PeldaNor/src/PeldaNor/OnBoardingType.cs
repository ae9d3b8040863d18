namespace PeldaNor
{
    /// <summary>
    /// The first-use hints the hub can show, one at a time.
    /// </summary>
    public enum OnBoardingType
    {
        TapSurprise,
        TapPlaySurprise,
        SwipeIslands,
        SwipeContent,
        TapAvatarPicker,
        Open3DModelView
    }
}

namespace PeldaNor
{
    /// <summary>
    /// The panels the hub shows over the islands.
    /// </summary>
    public enum HubScreenState
    {
        None,
        AppRater,
        AvatarEdit,
        AvatarPicker,
        Catalog,
        Download,
        NewContent,
        ParentalGate,
        ReasonToRegister,
        Waka,
        UserSelectState = AvatarPicker,
        ProfileList = AvatarPicker
    }

    /// <summary>
    /// How deep the hub's navigation is: the islands, or the contents of an island's container.
    /// </summary>
    public enum HubNavigationLevel
    {
        First = 0,
        Second = 1
    }
}

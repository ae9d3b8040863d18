namespace PeldaNor
{
    /// <summary>
    /// The app's stores by kind; each value is the store's Flux id.
    /// </summary>
    public enum MKStoreType
    {
        Catalog = 0,
        Navigation = 1,
        ApplicationState = 2,
        User = 3,
        Surprisery = 4
    }
}

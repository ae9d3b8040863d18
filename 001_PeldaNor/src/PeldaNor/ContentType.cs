namespace PeldaNor
{
    /// <summary>
    /// The contents the app opens; each name is also the content's folder name on disk.
    /// </summary>
    public enum ContentType
    {
        Hub,
        UserManager,
        Surprisery,
        Planet,
        StoryPlayer,
        StoryMaker,
        Bubblezor,
        Minigames,
        DrawingsMagic,
        DrawingsPhoto,
        DrawingsFree,
        DrawingsAnimated,
        DrawingsPhysics,
        IxraDor,
        AngryBirds,
        Emoji,
        EmojiMusic,
        HotWheels,
        KidsRoom,
        Ralvovik,
        CVSandbox
    }

    /// <summary>
    /// Install state of a content, as GetState reports it.
    /// </summary>
    public enum ContentState
    {
        NotInitialized,
        Ready,
        Unavailable,
        LocalContentMissing,
        OutdatedAssetVersion
    }

    /// <summary>
    /// Where a content's bundle comes from: shipped and always used, built in, shipped but
    /// replaceable by a download, or download only.
    /// </summary>
    public enum ContentBootType
    {
        Default,
        BuiltIn,
        Preloaded,
        Downloadable
    }

    public enum DevicePermission
    {
        None,
        Camera,
        Micro,
        ExternalStorage
    }
}

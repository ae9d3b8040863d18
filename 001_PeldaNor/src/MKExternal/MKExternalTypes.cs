namespace MKExternal
{
    /// <summary>
    /// The contents and the host name some categories differently; the aliases share the value,
    /// so a drawing saved under one name is found under the other.
    /// </summary>
    public enum DrawingCategory
    {
        Magic = 0,
        Photo = 1,
        Free = 2,
        Animated = 3,
        Physics = 4,
        Animal = 5,
        Object = 6,
        Character = 7,
        Library = 8,

        Camera = Photo,
        PhotoPaint = Photo,
        FreeDraw = Free,
        FreePaint = Free,
    }

    /// <summary>
    /// The first five match PeldaNor.Cache.ResourceType value for value (TEXT, TEXTURE, AUDIO,
    /// FOLDER, VIDEO).
    /// </summary>
    public enum ResourceType
    {
        Text = 0,
        Texture2D = 1,
        AudioClip = 2,
        Folder = 3,
        VIDEO = 4,
        GenericFile = 5,
        simpleString = 6,

        Texture = Texture2D,
        TEXTURE = Texture2D,
    }

    public enum RequestPermissionType
    {
        Camera,
        Microphone,
        QR,
    }

    public class ExternalVideoItem
    {
        public string Id { get; private set; }
        public string VideoName { get; private set; }
        public string Url { get; private set; }
        public bool IsVideo360 { get; private set; }
        public bool HasStarReward { get; private set; }
        public bool IsDRMProtected { get; private set; }

        public ExternalVideoItem(string id, string url, bool isVideo360, bool hasStarReward, bool isDRMProtected)
            : this(id, "", url, isVideo360, hasStarReward, isDRMProtected)
        {
        }

        public ExternalVideoItem(string id, string videoName, string url, bool isVideo360, bool hasStarReward, bool isDRMProtected)
        {
            Id = id;
            VideoName = videoName;
            Url = url;
            IsVideo360 = isVideo360;
            HasStarReward = hasStarReward;
            IsDRMProtected = isDRMProtected;
        }
    }
}

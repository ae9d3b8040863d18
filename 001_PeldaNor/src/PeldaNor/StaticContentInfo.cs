using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    public interface IContentInfo
    {
    }

    /// <summary>
    /// Built-in description of one content: its ids, bundle, entry scene and versions.
    /// </summary>
    [CreateAssetMenu(fileName = "ContentInfo", menuName = "PeldaNor/Static Content Info")]
    public class StaticContentInfo : ScriptableObject, IContentInfo
    {
        public int ContentID;
        public ContentType ContentType;
        public ContentBootType ContentBootType;
        public string BundleName = "";
        public string EntrySceneName = "";
        public string DefaultScreenName = "";
        public ScreenOrientation ScreenOrientation = ScreenOrientation.LandscapeLeft;
        public bool RequiresPermission;
        public DevicePermission DevicePermission;
        public List<string> QRList = new List<string>();
        public int CodeVersion;
        public int AssetVersion;
        public bool CanUpdate;
        public bool AlwaysAvailable;
        public bool LoadingPersistsOnStart;
        public bool OptimizedFor512MbDevices;
    }

    /// <summary>
    /// Every content the app knows, as ContentManager reads it at start.
    /// </summary>
    [CreateAssetMenu(fileName = "ContentDatabase", menuName = "PeldaNor/Static Content Database")]
    public class StaticContentDatabase : ScriptableObject
    {
        public List<StaticContentInfo> Database = new List<StaticContentInfo>();
    }
}

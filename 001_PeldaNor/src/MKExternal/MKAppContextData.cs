namespace MKExternal
{
    /// <summary>
    /// What the host tells a content about who plays it. ContentSavePath ends with a separator.
    /// </summary>
    public class MKAppContextData
    {
        public int ParentID;
        public int ChildID;
        public int ChildAge;
        public string ChildName;
        public string ChildPortrait;
        public string Gender;
        public string LanguageCode;
        public string CountryCode;
        public string DeviceUDID;
        public string ScannedQRCode;
        public string ContentSavePath;
        public object Payload;
    }
}

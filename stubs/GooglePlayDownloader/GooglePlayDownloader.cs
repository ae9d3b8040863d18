// Stand-in for GooglePlayDownloader (Android APK expansion-file plugin): not running on an Android device, so there is no external storage and no OBB.
public static partial class GooglePlayDownloader
{
    public static bool RunningOnAndroid()
    {
        return false;
    }

    public static string GetExpansionFilePath()
    {
        return null;
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        return null;
    }

    public static void FetchOBB()
    {
    }
}

/// <summary>
/// Where a background download of a catalog item stands; a failed one may be started again.
/// </summary>
public enum DownloadStateType
{
    Downloading,
    Downloaded,
    Failed
}

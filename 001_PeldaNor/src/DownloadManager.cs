/*
 * Tracks background downloads of catalog items in a static dictionary keyed by item ID. It starts
 * each download through the cache manager singleton and updates the entry's state, progress and
 * resource from the callbacks. Only video items are started. A new request for an ID already
 * present is ignored unless its earlier attempt failed, in which case the entry is replaced.
 * Cancelling marks the entry failed before cancelling the cache load, so the item can be requested
 * again.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using PeldaNor;
using CacheManager = PeldaNor.Cache.CacheManager;
using MKExternal;

public static class DownloadManager
{
    /// <summary>
    /// Entries are never removed after success, so an item that finished downloading is not fetched
    /// again through Download.
    /// </summary>
    static Dictionary<int, DownloadState> BACKGROUND_DOWNLOADS = new Dictionary<int, DownloadState>();
    public static void DownloadCatalogItem(ICatalogItem item, UnityAction onSucess = null, UnityAction onFailed = null, UnityAction<float> onProgress = null)
    {
        if (item.ItemType == CatalogItemType.Video) {
            Download(item, onSucess, onFailed, onProgress, ((CatalogVideo)item).DownloadURL, ResourceType.VIDEO);
        }
    }

    static void Download(ICatalogItem item, UnityAction onSucess, UnityAction onFailed, UnityAction<float> onProgress, string downloadUrl, ResourceType rType)
    {
        // Downloading or Downloaded entries make the call a no-op, and the callbacks passed in are
        // then never invoked.
        if (BACKGROUND_DOWNLOADS.ContainsKey(item.ID)) {
            if (BACKGROUND_DOWNLOADS[item.ID].State == DownloadStateType.Failed) {
                BACKGROUND_DOWNLOADS.Remove(item.ID);
            } else {
                return;
            }
        }
        UnitySingleton<CacheManager>.Instance.RemoveResourceFromCacheOnly(downloadUrl);
        var backgroundDownload = new DownloadState(item, DownloadStateType.Downloading, 0);
        // Registered before LoadResource starts, so a repeat call made during the download already
        // finds the entry.
        BACKGROUND_DOWNLOADS.Add(item.ID, backgroundDownload);
        UnitySingleton<CacheManager>.Instance.LoadResource(downloadUrl, rType,
            new ResourceCallback((ulong id, object downloadedResource) => {
                backgroundDownload.State = DownloadStateType.Downloaded;
                backgroundDownload.DownloadedResource = downloadedResource;
                onSucess?.Invoke();
            }),
            new FailureCallback((ulong id) => {
                backgroundDownload.State = DownloadStateType.Failed;
                onFailed?.Invoke();
            }),
            new ProgressCallback((ulong id, float progress) => {
                backgroundDownload.Progress = progress;
                onProgress?.Invoke(progress);
            }),
            false
        );
    }

    public static void CancelCatalogItemDownload(ICatalogItem item)
    {
        // The item must already have an entry, since the indexer throws KeyNotFoundException
        // otherwise.
        BACKGROUND_DOWNLOADS[item.ID].State = DownloadStateType.Failed;
        if (item.ItemType == CatalogItemType.Video) {
            UnitySingleton<CacheManager>.Instance.CancelResource(((CatalogVideo)item).DownloadURL);
        } else if (item.ItemType == CatalogItemType.Content) {
            var contentType = UnitySingleton<ContentManager>.Instance.GetContentType(((CatalogContent)item).ContentID);
            // A content item with no content type keeps loading, even though its entry is already
            // marked Failed.
            if (!contentType.HasValue) return;
            UnitySingleton<CacheManager>.Instance.CancelResource(item.Link);
        }
    }
}

public class DownloadState {
    public ICatalogItem Item;
    public float Progress;
    public DownloadStateType State;
    public object DownloadedResource;

    public DownloadState(ICatalogItem item, DownloadStateType state, float progress, object downloadedResource = null){
        this.Item = item;
        this.State = state;
        this.Progress = progress;
        this.DownloadedResource = downloadedResource;
    }
}

/*
 * Singleton store that tracks catalog item downloads through CacheManager.
 * DOWNLOAD_AND_OPEN_CATALOG_ITEM starts a foreground download, emits typed events for start,
 * finish, failure and cancel, and dispatches OPEN_CATALOG_ITEM when the item is loaded or already
 * cached. DOWNLOAD_CATALOG_ITEM starts background downloads, which are kept per item id and
 * announced only with null refreshes. Both request kinds raise a counter saved in the settings
 * database.
 */
using System.Collections.Generic;

using Flux;

using SimpleSQL;

using PeldaNor.Cache;

namespace PeldaNor.Flux
{
	public class DownloadStore : FluxBaseStore
	{
		/// <summary>
		/// Mutable record shared with the cache callbacks, which update its state, progress and
		/// resource after OnDispatch has returned.
		/// </summary>
		public class DownloadState
		{
			public enum State {
				Downloading,
				Downloaded,
				Failed,
			}

			public CatalogItem item;
			public float progress;
			public State state;
			public object downloadedResource;
		}

		private static readonly DownloadStore m_Instance;

		public override StoreType StoreType {
			get {
				return StoreType.DOWNLOAD_STORE;
			}
		}

		public DownloadState currentForegroundDownload { get; private set; }
		/// <summary>
		/// Set only on cancel, to whichever download was current at that moment.
		/// </summary>
		public DownloadState lastForegroundDownload { get; private set; }
		/// <summary>
		/// Entries are removed only when a failed item is requested again, so finished downloads
		/// stay here.
		/// </summary>
		private Dictionary<string, DownloadState> backgroundDownloads = new Dictionary<string, DownloadState>();

		public bool IsDownloadInProgress {
			get {
				return currentForegroundDownload != null && currentForegroundDownload.state == DownloadState.State.Downloading;
			}
		}

		int _totalNumberOfDownloads = 0;

		public int TotalNumberOfDownloads {
			get {
				return this._totalNumberOfDownloads;
			}
			private set
			{
				this._totalNumberOfDownloads = value;
				DBManager.Instance.AddSetting ("total_number_of_downloads", this._totalNumberOfDownloads.ToString());
			}
		}

		private DownloadStore ()
		{
			// Runs from the static constructor, so the store joins the dispatcher only when
			// something first reads DownloadStore; actions dispatched before that never reach it.
			FluxDispatcher.Instance.RegisterStore (this);
			var setting = DBManager.Instance.GetSetting ("total_number_of_downloads");
			if (setting != null) {
				int.TryParse (setting.Value, out this._totalNumberOfDownloads);
			}
		}

		public static DownloadStore Instance {
			get {
				return m_Instance;
			}
		}

		static DownloadStore()
		{
			m_Instance = new DownloadStore ();
		}

		public DownloadState GetDownload (string itemId)
		{
			DownloadState download = null;
			backgroundDownloads.TryGetValue (itemId, out download);
			// Background entries win; the foreground download is returned only when there is no
			// background entry and its item id matches.
			if (download == null && currentForegroundDownload != null && currentForegroundDownload.item.id == itemId) {
				download = currentForegroundDownload;
			}
			return download;
		}

		public override void OnDispatch (FluxAction action)
		{
			switch (action.ActionType) {
			case FluxActionType.DOWNLOAD_AND_OPEN_CATALOG_ITEM:
				// Counted before the cache check, so opening a cached item also increments the
				// total. The payload must be a CatalogItem.
				TotalNumberOfDownloads++;
				var CatalogItem = action.Payload as CatalogItem;
				this.Log ("Received DOWNLOAD_CATALOG_ITEM for item " + CatalogItem.ToString());

				string url = CatalogItem.downloadURL;

				object cachedResource;
				if (CacheManager.Instance.IsResourceInCache(url, out cachedResource)) {
					// Resource has already been loaded in memory. Open straightaway
					currentForegroundDownload = null;
					// Nested dispatch: every store handles OPEN_CATALOG_ITEM before this case
					// finishes.
					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG_ITEM, CatalogItem));
				}
				else {
					var state = new DownloadState {
						item = CatalogItem,
						state = DownloadState.State.Downloading,
						progress = 0f,
						downloadedResource = null,
					};

					currentForegroundDownload = state;

					CacheManager.Instance.LoadResource (url, ResourceType.FOLDER,
							// ResourceCallback onLoaded
							(id, downloadedResource) => {
						state.state = DownloadState.State.Downloaded;
						state.downloadedResource = downloadedResource;

						this.EmitChanges (new DownloadFinished());

						FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG_ITEM, CatalogItem));
					},
							// FailureCallback onError
							(id) => {
						state.state = DownloadState.State.Failed;
						
						this.EmitChanges (new DownloadFailed());
					},

							// ProgressCallback onProgress
							(id, progress) => {
						// Progress is stored without emitting; observers read it from the state.
						state.progress = progress;
					},
							// Reload the resource if it is already cached
							false);

					this.EmitChanges (new DownloadStarted());

				}
				break;
			case FluxActionType.CANCEL_DOWNLOAD_ITEM:
				var item = action.Payload as CatalogItem;
				var itemUrl = item.downloadURL;
				this.Log ("Received CANCEL_DOWNLOAD_ITEM for item " + item.ToString());
				CacheManager.Instance.CancelResource (itemUrl);
				// The current download moves to lastForegroundDownload whatever item the payload
				// names.
				this.lastForegroundDownload = this.currentForegroundDownload;
				this.currentForegroundDownload = null;
				this.EmitChanges (new DownloadCancelled());
				break;
			case FluxActionType.DOWNLOAD_CATALOG_ITEM:

				var bgItem = action.Payload as CatalogItem;
				// Incremented before the duplicate check, so a repeated request that returns early
				// still counts.
				this.TotalNumberOfDownloads++;

				if (backgroundDownloads.ContainsKey (bgItem.id)) {
					// If it is already in background download queue and it is not failed, do not create double downloaded
					var existingBGDownload = backgroundDownloads [bgItem.id];
					// Only a failed entry is replaced; otherwise the request is ignored.
					if (existingBGDownload.state != DownloadState.State.Failed) {
						return;
					}

					else {
						// if it is in background download queue and its download is failed before, remove it from background download queue and proceed
						backgroundDownloads.Remove (bgItem.id);
					}
				}
				var bgState = new DownloadState {
					item = bgItem,
					state = DownloadState.State.Downloading,
					progress = 0f,
					downloadedResource = null,
				};
				backgroundDownloads.Add (bgItem.id, bgState);

				CacheManager.Instance.LoadResource (bgItem.downloadURL, ResourceType.VIDEO,
					// ResourceCallback onLoaded
					(id, downloadedResource) => {
						bgState.state = DownloadState.State.Downloaded;
						bgState.downloadedResource = downloadedResource;
						// Background changes emit a null event, so observers waiting for typed
						// events such as DownloadStarted ignore them.
						this.EmitChanges ();
					},
					// FailureCallback onError
					(id) => {
					bgState.state = DownloadState.State.Failed;
					this.EmitChanges ();
				},

					// ProgressCallback onProgress
					(id, progress) => {
						bgState.progress = progress;
					},
					// Reload the resource if it is already cached
					false);

				this.EmitChanges ();
				break;
			}
		}
	}
}

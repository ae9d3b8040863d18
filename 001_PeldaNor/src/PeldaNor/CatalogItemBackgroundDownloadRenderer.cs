/*
 * Drives the download badge on a catalog tile. CatalogItemRenderer hands it an item, which is
 * stored together with a pending flag. The next Update shows the badge only for video content and
 * sets its state. After that, LateUpdate refreshes the Downloaded flag and the progress fill every
 * frame from the cache and DownloadStore. The badge button dispatches a download action for the
 * stored item.
 */
using UnityEngine;
using UnityEngine.UI;
using Flux;
using PeldaNor.Cache;
using PeldaNor.Flux;

namespace PeldaNor
{
	public class CatalogItemBackgroundDownloadRenderer : MonoBehaviour, IFluxStoreObserver
	{
		public Animator downloadAnimator;
		public Button downloadButton;
		public Image downloadProgressImage;

		private CatalogItem item;
		private bool waitingForUpdate = false;

		void Start()
		{
			DownloadStore.Instance.RegisterObserver(this);

			// The item field is read when the click happens, so the action carries the item most
			// recently rendered.
			downloadButton.onClick.AddListener(() =>
			{
				FluxAction action = new FluxAction(FluxActionType.DOWNLOAD_CATALOG_ITEM, item);
				FluxDispatcher.Instance.Dispatch(action);
			});
		}

		void OnDestroy()
		{
			DownloadStore.Instance.UnregisterObserver(this);
		}

		public void Refresh(IFluxEvent refreshEvent)
		{
		}


		public void RenderCatalogItemBackgroundDownload(CatalogItem item)
		{
			this.item = item;
			waitingForUpdate = true;
		}

		public void HideDownloadBadge()
		{
			item = null;
			waitingForUpdate = false;
			downloadAnimator.gameObject.SetActive(false);
		}

		bool ShouldShowDownloadBadge(CatalogItem item)
		{
			return item.isVideoContent;
		}

		void UpdateDownloadBadge(CatalogItem item)
		{
			downloadAnimator.gameObject.SetActive(false);

			if (!ShouldShowDownloadBadge(item))
				return;

			downloadAnimator.gameObject.SetActive(true);
			UpdateDownloadState(item);

		}

		/// <summary>
		/// A cached URL counts as fully downloaded with a full fill. Otherwise the fill comes from
		/// the DownloadStore entry for the item id, or is 0 when no entry exists.
		/// </summary>
		void UpdateDownloadState(CatalogItem item)
		{
			if (CacheManager.Instance.IsResourceInCache(item.downloadURL)) {
				downloadAnimator.SetBool("Downloaded", true);
				downloadAnimator.SetBool("hidden", false);
				downloadProgressImage.fillAmount = 1f;
         	} else {
				downloadAnimator.SetBool("Downloaded", false);
				downloadAnimator.SetBool("hidden", false);
	        	DownloadStore.DownloadState downloadState = DownloadStore.Instance.GetDownload(item.id);
				if (downloadState != null)
					downloadProgressImage.fillAmount = downloadState.progress;
				else
					downloadProgressImage.fillAmount = 0f;
	        }
		}

		void Update()
		{
			if (waitingForUpdate) {

				if (ShouldShowDownloadBadge(item) && !Singleton<InternetChecker>.Instance.HasInternet) {
					downloadAnimator.SetBool("hidden", true);
				}

				UpdateDownloadBadge(item);

				waitingForUpdate = false;
			}
		}

		void LateUpdate()
		{
			if (item == null || !ShouldShowDownloadBadge(item))
				return;
			
			UpdateDownloadState(item);
		}

	}
}

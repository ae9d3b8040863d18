/*
 * Shows a download badge on a catalog cell. A render call stores the item and wires the button so
 * that a click starts a download whose progress fills an image. On the next Update the badge is
 * shown for video items and hidden for all others. After that, every LateUpdate keeps the badge's
 * "Downloaded" animator flag in step with whether the video's download URL is in the cache, for
 * video items only. HideDownloadBadge clears the stored item, which stops both update loops.
 */
using FluxUnity;
using PeldaNor.Cache;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace PeldaNor
{
    public class HubUICatalogItemDownloadRenderer : MonoBehaviour
    {
        [SerializeField] Animator _DownloadAnimator;
        [SerializeField] Button _DownloadButton;
        [SerializeField] Image _DownloadProgressImage;

        ICatalogItem _Item;
        /// <summary>
        /// Set by each render call and cleared after one Update, so the badge setup runs once per
        /// render, one frame later.
        /// </summary>
        bool _WaitingForUpdate;

        public void RenderCatalogItemBackgroundDownload(ICatalogItem item)
        {
            _Item = item;
            _WaitingForUpdate = true;

            // Cells are reused for other items, so old listeners are removed first; otherwise one
            // click would also start downloads for items this cell showed earlier.
            _DownloadButton.onClick.RemoveAllListeners();
            _DownloadButton.onClick.AddListener(() =>
            {
                _DownloadAnimator.SetTrigger("Click");
                // The completion callback sets the fill to full. The progress callback writes
                // straight into fillAmount, which Unity clamps to 0–1.
                DownloadManager.DownloadCatalogItem(item,
                () =>
                {
                    _DownloadProgressImage.fillAmount = 1;
                },
                null,
                progress =>
                {
                    _DownloadProgressImage.fillAmount = progress;
                });
            });
        }

        public void HideDownloadBadge()
        {
            _Item = null;
            _WaitingForUpdate = false;
            _DownloadAnimator.gameObject.SetActive(false);
        }

        // avoid potential null reference when UpdateDownloadBadge gets called too early (e.g. first refresh)
        void Update()
        {
            if (!_WaitingForUpdate)
                return;

            //mark as hidden so that we won't play downloaded effect when not enwidened
            if (_Item.ItemType == CatalogItemType.Video && !UnitySingleton<InternetChecker>.Instance.HasInternet)
            {
                _DownloadAnimator.SetBool("hidden", true);
            }
            UpdateDownloadBadge(_Item);

            _WaitingForUpdate = false;
        }

        void LateUpdate()
        {
            if (_Item == null)
                return;

            if (_Item.ItemType != CatalogItemType.Video)
                return;

            UpdateDownloadState(_Item);
        }

        void UpdateDownloadBadge(ICatalogItem item)
        {
            // Only the video branch activates the badge before its state is read; any other item
            // type leaves it hidden.
            if (_Item.ItemType != CatalogItemType.Video)
            {
                _DownloadAnimator.gameObject.SetActive(false);
                return;
            }
            _DownloadAnimator.gameObject.SetActive(true);

            UpdateDownloadState(item);
        }

        void UpdateDownloadState(ICatalogItem item)
        {
            // The cast throws for anything that is not a CatalogVideo, so both callers reach this
            // only after an ItemType check.
            var videoDownloadUrl = ((CatalogVideo)item).DownloadURL;

            if (string.IsNullOrEmpty(videoDownloadUrl))
            {
                _DownloadAnimator.gameObject.SetActive(false);
                return;
            }
                        
            if (UnitySingleton<CacheManager>.Instance.IsResourceInCache(videoDownloadUrl))
            {
                // Flags change only while the badge object is active, so a badge hidden for
                // lacking a URL stays untouched. Setting "hidden" to false here undoes the offline
                // flag set in Update.
                if (_DownloadAnimator.gameObject.activeSelf)
                {
                    _DownloadAnimator.SetBool("Downloaded", true);
                    _DownloadAnimator.SetBool("hidden", false);
                }
            } else 
            {
                if (_DownloadAnimator.gameObject.activeSelf)
                {
                    _DownloadAnimator.SetBool("Downloaded", false);
                    _DownloadAnimator.SetBool("hidden", false);
                }
            }
        }
    }
}

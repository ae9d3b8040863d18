/*
 * Reports a catalog cell as viewed once it is inside the visible part of its horizontal scroll
 * view. Two seconds after the cell is enabled it checks its position. While the cell is outside
 * the view it checks again every second. Once the cell is inside, it dispatches a single
 * ChildReachedCatalogItemProgress with state Viewed and stops.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;
using PeldaNor.Services.Video;

namespace PeldaNor
{
    public class CatalogItemViewNotifier : MonoBehaviour
    {

        [SerializeField]
        private RectTransform _Transform;


        /// <summary>
        /// Looks for a hub item renderer first, then a video cell renderer, and returns null if the
        /// object has neither.
        /// </summary>
        private ICatalogItem LinkedCatalogItem
        {
            get
            {
                HubUICatalogItemRenderer item = GetComponent<HubUICatalogItemRenderer>();
                if (item != null)
                {
                    return item.Item;
                }
                VideoItemCellRenderer video = GetComponent<VideoItemCellRenderer>();
                if(video != null)
                {
                    return video.Item;
                }
                return null;
            }
        }

        void OnEnable()
        {
            // The string must match the method name exactly, or the call never fires.
            Invoke("CheckVisiblity", 2f);
        }

        void OnDisable()
        {
            // Cancels any pending check, so a hidden cell does not report a view.
            CancelInvoke("CheckVisiblity");
        }

        void CheckVisiblity()
        {
            var item = LinkedCatalogItem;

            // Only Content and Video items are tracked. Other items stop here without scheduling
            // another check.
            bool isProgressTracked = item != null && (item.ItemType == CatalogItemType.Content || item.ItemType == CatalogItemType.Video);

            if (LinkedCatalogItem != null && isProgressTracked)
            {
                // Cell x plus the parent's scroll offset gives the cell's x inside the viewport.
                // Example: a cell at 500 with the content scrolled to -300 gives 200.
                var pos = _Transform.anchoredPosition.x + transform.parent.GetComponent<RectTransform>().anchoredPosition.x;
                var scrollSize = GetComponentInParent<ScrollRect>().GetComponent<RectTransform>().rect.size;
                // A cell counts as visible from 0 up to 90% of the viewport width. With a viewport
                // 1000 wide, 200 passes and 950 does not.
                if (pos > 0.9f * scrollSize.x || pos < 0)
                {
                    Invoke("CheckVisiblity", 1f);
                    return;
                }

                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(item.ID.ToString(), CatalogItemProgress.State.Viewed));
            }
        }

    }
}

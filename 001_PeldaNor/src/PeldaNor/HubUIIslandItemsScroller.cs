/*
 * Supplies a catalog container's items to an EnhancedScroller as its delegate. Each cell has the
 * renderer's fixed size and is taken from the scroller's recycling pool. On show, the list reloads
 * and jumps straight to the last item. After a one-second delay it scrolls back to the first item,
 * and only then binds the scroll callback that reports a content swipe for onboarding. When a cell
 * becomes visible, it is rendered with its data item; closing detaches the delegate and clears the
 * pool.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using System.Collections;
using UnityEngine;


namespace PeldaNor
{
    public class HubUIIslandItemsScroller : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [SerializeField] EnhancedScroller _Scroller;

        [SerializeField] HubUICatalogItemRenderer _Prefab;

        CatalogContainer _CurrentContainer;

        public void ShowItems(CatalogContainer container)
        {
            UpdateCurrentList(container);
        }

        void UpdateCurrentList(CatalogContainer container)
        {
            _CurrentContainer = container;
            // Delegate and visibility callback are set before ReloadData, which asks them for the
            // cell count and cell views.
            _Scroller.Delegate = this;

            _Scroller.gameObject.SetActive(true);

            _Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
            _Scroller.ReloadData();

            //jump to the end of the list (last item)
            _Scroller.JumpToDataIndex(_CurrentContainer.CatalogItems.Count - 1, 0.5f, 0.5f, true, EnhancedScroller.TweenType.immediate, 0.0f, ()=>
            {
                StartCoroutine(JumpWithDelay());
            });

            
        }     
        
        IEnumerator JumpWithDelay(float d = 1f)
        {
            yield return new WaitForSeconds(d);
            _Scroller.JumpToDataIndex(0, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, 0.5f);
            // Waits 0.6 s, longer than the 0.5 s tween, so the automatic scroll back is not
            // reported as a user swipe.
            yield return new WaitForSeconds(0.6f);

            //bind scroller events after setting up the initial state
            _Scroller.scrollerScrolled = ScrollerScrolled;
        }

        void ScrollerScrolled(EnhancedScroller scroller, Vector2 val, float scrollposition)
        {
            if (FluxBaseStore<OnBoardingStore>.Instance.CanDoOnboarding &&
                !FluxBaseStore<OnBoardingStore>.Instance.HasSwipedContent)
            {
                // Fires on every scroll event while onboarding allows it, until the store records
                // the swipe.
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ONB_SWIPED_CONTENT());
            }
        }

        public void CloseItems()
        {
            _CurrentContainer = null;
            // The container is dropped here, so the delegate is detached before reloading;
            // GetNumberOfCells would otherwise read the null container.
            _Scroller.Delegate = null;
            _Scroller.ReloadData();
            _Scroller.ClearRecycled();
            _Scroller.Reset();
            _Scroller.gameObject.SetActive(false);
        }

        void CellViewVisibilityChanged(EnhancedScrollerCellView cellview)
        {
            var item = cellview as HubUICatalogItemRenderer;

            // Cell activity follows the scroller's flag. Only cells becoming active are rendered,
            // with the item at their dataIndex.
            cellview.gameObject.SetActive(cellview.active);

            if (cellview.active)
                item.RenderCatalogItem(_CurrentContainer.CatalogItems[cellview.dataIndex]);
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return _CurrentContainer.CatalogItems.Count;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return HubUICatalogItemRenderer.CellSize;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            HubUICatalogItemRenderer instance = scroller.GetCellView(_Prefab) as HubUICatalogItemRenderer;

            instance.name = "Item " + dataIndex;

            return instance;
        }
    }
}

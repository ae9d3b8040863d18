/*
 * Shows the items of the current catalog section in an EnhancedScroller and hides the scroller
 * while the home section is selected. It reads the section from CatalogStore, caches it in
 * currentSection, and re-renders when the store reports a different section id or a
 * CatalogAvailabilityChanged event. The scroller calls back into the IEnhancedScrollerDelegate
 * members for cell counts, sizes and pooled views, and each cell's content is filled in by
 * CellViewVisibilityChanged. On early sessions a one-time hint animation scrolls to the end of the
 * list and back.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using Flux;
using PeldaNor.Flux;
using System.Collections;
using UnityEngine;

namespace PeldaNor
{
    public class NewHomeCatalogSectionListRenderer : MonoBehaviour, IEnhancedScrollerDelegate, IFluxStoreObserver
    {
        public EnhancedScroller scroller;

        public CatalogItemRenderer defaultItemRendererPrefab;

        private CatalogSection currentSection;

        /// <summary>
        /// Static, so every instance shares it for the whole run: once the hint has played, no
        /// renderer plays it again until the process restarts.
        /// </summary>
        private static bool alreadyShownCanScrollHint = false;

        /// <summary>
        /// The count is read from the store's current section, not the cached currentSection field,
        /// so it matches the items indexed in CellViewVisibilityChanged.
        /// </summary>
        int IEnhancedScrollerDelegate.GetNumberOfCells(EnhancedScroller scroller)
        {
            return CatalogStore.Instance.currentSection.numberOfItems;
        }

        float IEnhancedScrollerDelegate.GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return CatalogItemRenderer.cellSize;
        }

        /// <summary>
        /// The cell is only taken from the scroller's pool here and renamed by data index; its
        /// content is rendered later, when CellViewVisibilityChanged sees it become active.
        /// </summary>
        EnhancedScrollerCellView IEnhancedScrollerDelegate.GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            CatalogItem item = null;

            var result = scroller.GetCellView(prefabForCatalogItem(item)) as CatalogItemRenderer;

            result.name = "Item " + dataIndex;

            return result;
        }
        
        private void Start()
        {
            // The scroller starts hidden and is shown only once a non-home section is rendered.
            scroller.gameObject.SetActive(false);

            currentSection = CatalogStore.Instance.currentSection;

            CatalogStore.Instance.RegisterObserver(this);

            // In the home section nothing is rendered at start and the scroller stays hidden.
            if(!CatalogStore.Instance.currentSection.isHomeSection)
                UpdateCurrentSectionList(false);
        }

        private void OnDestroy()
        {
            CatalogStore.Instance.UnregisterObserver(this);
        }

        /// <summary>
        /// Works from two triggers: a change of section id, or a CatalogAvailabilityChanged event.
        /// Any other event that arrives without a section change does nothing.
        /// </summary>
        public void Refresh(IFluxEvent refreshEvent)
        {
            if (wasSectionChanged())
            {
                var oldSection = currentSection;
                currentSection = CatalogStore.Instance.currentSection;
                // The list is rebuilt at once unless the move is from the home section to another
                // section. In that case UpdateCurrentSection runs after 0.5 s through Invoke,
                // which looks the method up by its string name, so renaming that method breaks the
                // delayed update.
                if (!oldSection.isHomeSection || currentSection.isHomeSection)
                {
                    var sessions = UserManagerStore.Instance.NumberOfSessions;
                    // Example: if the hint has not been shown and NumberOfSessions is 1, the
                    // argument is true; with 2 sessions it is false.
                    UpdateCurrentSectionList(!alreadyShownCanScrollHint &&
                                             sessions < 2);
                }
                else
                    Invoke("UpdateCurrentSection", .5f);

            }
            else if (refreshEvent is CatalogAvailabilityChanged)
            {
                if (currentSection.isHomeSection)
                {
                    var sessions = UserManagerStore.Instance.NumberOfSessions;
                    // Animate the section list scroll only when it's the first session
                    UpdateCurrentSectionList(!alreadyShownCanScrollHint &&
                                             sessions < 2);
                }
                else
                    Invoke("UpdateCurrentSection", .5f);

            }
        }

        private void UpdateCurrentSection()
        {
            var sessions = UserManagerStore.Instance.NumberOfSessions;
            // Animate the section list scroll only when it's the first session
            UpdateCurrentSectionList(!alreadyShownCanScrollHint &&
                                     sessions < 2);
        }

        private void UpdateCurrentSectionList(bool showCanScrollHint)
        {
            // Home section: the scroller is detached from this delegate, reloaded, cleared of
            // recycled cells and reset before being hidden, so the next section shown starts from
            // a reset scroller.
            if (currentSection.isHomeSection)
            {
                scroller.Delegate = null;
                scroller.ReloadData();
                scroller.ClearRecycled();
                scroller.Reset();

                scroller.gameObject.SetActive(false);
            }
            else
            {
                scroller.Delegate = this;
                scroller.gameObject.SetActive(true);
                RenderSection(currentSection, showCanScrollHint);
            }
        }

        /// <summary>
        /// Sections are compared by id rather than by reference. The result is false while nothing
        /// is cached, and CatalogStore.Instance.currentSection must not be null here.
        /// </summary>
        private bool wasSectionChanged()
        {
            return this.currentSection != null &&
                this.currentSection.id != CatalogStore.Instance.currentSection.id;
        }

        private void RenderSection(CatalogSection section, bool showCanScrollHint)
        {
            // The visibility callback and delegate are set before ReloadData, so cells created by
            // the reload are rendered through CellViewVisibilityChanged.
            scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
            scroller.Delegate = this;

            scroller.ReloadData();

            if (showCanScrollHint)
            {
                StartCoroutine(DisplayCanScrollListHintAnimation());
                // The flag is set when the coroutine starts, not when it finishes, so a second
                // refresh during the animation does not start it again.
                alreadyShownCanScrollHint = true;
            }
        }

        private IEnumerator DisplayCanScrollListHintAnimation()
        {
            // Example: with 10 items this jumps instantly to data index 9, waits 0.4 s, then eases
            // back to index 0 over 1 s, showing that the list can scroll.
            scroller.JumpToDataIndex(
                dataIndex: CatalogStore.Instance.currentSection.numberOfItems - 1,
                scrollerOffset: .5f,
                scrollerScaleOffset: 0,
                useSpacing: true,
                tweenType: EnhancedScroller.TweenType.immediate,
                tweenTime: 0
                );

            yield return new WaitForSeconds(.4f);

            scroller.JumpToDataIndex(
                dataIndex: 0,
                scrollerOffset: .5f,
                scrollerScaleOffset: .5f,
                useSpacing: true,
                tweenType: EnhancedScroller.TweenType.easeOutQuad,
                tweenTime: 1
                );
        }

        private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            // The cast expects every cell view to be a CatalogItemRenderer. This holds because
            // GetCellView only hands out cells made from defaultItemRendererPrefab.
            var rend = cellView as CatalogItemRenderer;
            var isActive = cellView.active;
            cellView.gameObject.SetActive(isActive);
            if (isActive)
            {
                // dataIndex indexes the store's current section items, so it must stay below
                // numberOfItems, which is the count the scroller was given.
                rend.RenderCatalogItem(
            CatalogStore.Instance.currentSection.items[cellView.dataIndex]);
            }
        }

        private CatalogItemRenderer prefabForCatalogItem(CatalogItem item)
        {
            return defaultItemRendererPrefab;
        }
    }
}

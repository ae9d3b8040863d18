/*
 * Drives the gallery panel from creator store events and feeds the EnhancedScroller one cell per
 * drawing in the store's gallery. Refresh activates the panel while navigation is in Gallery,
 * reloads the scroller when navigation switches to Gallery, and on DrawingLoaded plays the Hidden
 * animation and deactivates the panel a second later. The scroller calls back through the explicit
 * delegate methods for the cell count, for a fixed cell width taken from the prefab's
 * LayoutElement, and for recycled GalleryDrawingRenderer views bound to drawings by data index.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using Flux;

namespace PeldaNor.Creator
{
    public class GalleryRenderer : FluxBaseMonoBehaviourRenderer, IEnhancedScrollerDelegate
    {
        public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }


        public RectTransform GalleryRoot;
        public Animator GalleryAnimator;

        public EnhancedScroller scroller;
        public GalleryDrawingRenderer ItemPrefab;



        void Awake()
        {
            // Registers this renderer so the scroller asks it for counts, sizes and cell views
            // when ReloadData runs.
            scroller.Delegate = this;
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (CreatorStore.Instance.CurrentNavState == CreatorStore.NavigationState.Gallery)
            {
                GalleryRoot.gameObject.SetActive(true);
            }


            if (transition is NavigationStateChanged)
            {
                if (((NavigationStateChanged)transition).currentState == CreatorStore.NavigationState.Gallery)
                {

                    scroller.ReloadData();
                }
            }
            else if (transition is DrawingLoaded)
            {
                if (GalleryRoot.gameObject.activeSelf)
                {
                    // Hiding only starts if the panel is active, so a load while it is already
                    // hidden starts no coroutine.
                    StartCoroutine(HideGallery());
                }
            }

            
        }

        IEnumerator HideGallery()
        {
            GalleryAnimator.SetTrigger("Hidden");
            // Gives the Hidden animation one second to play before the root object is switched
            // off.
            yield return new WaitForSeconds(1);
            GalleryRoot.gameObject.SetActive(false);
        }

        int IEnhancedScrollerDelegate.GetNumberOfCells(EnhancedScroller scroller)
        {
            return CreatorStore.Instance.Gallery.Drawings.Count;
        }

        float IEnhancedScrollerDelegate.GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every cell gets the same size, the prefab's preferred width, whatever the data
            // index.
            return ItemPrefab.GetComponent<LayoutElement>().preferredWidth;
        }

        EnhancedScrollerCellView IEnhancedScrollerDelegate.GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {

            Drawing drawing = CreatorStore.Instance.Gallery.Drawings[dataIndex];
            GalleryDrawingRenderer cellView = scroller.GetCellView(ItemPrefab) as GalleryDrawingRenderer;
            // A recycled view may still show the previous drawing's sprite. Clearing it makes the
            // cell's Update fetch this drawing's thumbnail.
            cellView.ClearThumbnail();
            cellView.Drawing = drawing;
            cellView.name = "Item " + dataIndex;

            return cellView;
        }

        /// <summary>
        /// Rebinds an active cell to the drawing at its dataIndex. On deactivation it drops the
        /// drawing and clears the sprite, so the cell's Update shows nothing.
        /// </summary>
        void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            GalleryDrawingRenderer galleryDrawingRenderer = cellView as GalleryDrawingRenderer;
            if (cellView.active)
            {
                galleryDrawingRenderer.Drawing = Creator.CreatorStore.Instance.Gallery.Drawings[cellView.dataIndex];
            }
            else
            {
                galleryDrawingRenderer.Drawing = null;
                galleryDrawingRenderer.ClearThumbnail();
            }
        }
    }
}

/*
 * A scroller cell that shows one Drawing's thumbnail and star cost, and on click dispatches a load
 * of that drawing's Index followed by closing the gallery. The owning scroller delegate assigns
 * Drawing. Update then starts the drawing's thumbnail coroutine when no sprite is shown, copies
 * Drawing.Thumbnail in, and shows the stars only for a positive cost. Disabling the cell clears
 * the sprite and unloads the drawing's thumbnail.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Flux;

namespace PeldaNor.Creator
{
    public class GalleryDrawingRenderer : global::StoryPlayer.EnhancedUI.EnhancedScroller.EnhancedScrollerCellView, IPointerClickHandler
    {
        public Drawing Drawing;

        public Image ThumbnailRenderer;

        public Transform StarsRootTransform;
        public Text StarsRequiredText;
        public void OnPointerClick(PointerEventData eventData)
        {
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_LOAD_DRAWING, Drawing.Index));
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_CLOSE_GALLERY));
        }

        public void ClearThumbnail()
        {
            ThumbnailRenderer.overrideSprite = null;
        }
        
        void OnDisable()
        {
            ClearThumbnail();
            if (Drawing != null)
            {
                Drawing.UnloadThumbnail();
            }
        }

        void Update()
        {
            if (Drawing == null)
            {
                ThumbnailRenderer.overrideSprite = null;
                return;
            }

            if (ThumbnailRenderer.overrideSprite == null)
            {
                if (Drawing.LoadingThumbnail == false)
                {
                    StartCoroutine(Drawing.LoadThumbnail());
                }
                // Thumbnail may still be null while loading. The sprite then stays null and this
                // branch runs again next frame, while the LoadingThumbnail check keeps the
                // coroutine from being started twice.
                ThumbnailRenderer.overrideSprite = Drawing.Thumbnail;
            }

            StarsRootTransform.gameObject.SetActive(Drawing.StarsCost > 0);
            if (Drawing.StarsCost > 0)
            {
               StarsRequiredText.text = Drawing.StarsCost.ToString();
            }
        }
    }
}

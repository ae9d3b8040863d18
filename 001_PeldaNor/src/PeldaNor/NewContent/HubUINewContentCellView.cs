/*
 * Provides the recyclable cell views of the new-content scroller. The base view stores whatever
 * CellData the scroller hands it. The header view shows a category title and stretches its two
 * background images to fit that title. Each time the header is enabled, it restarts a coroutine
 * that waits one frame, reads the text width and applies it, plus a margin, to both images.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace PeldaNor.NewContent
{
    public class HubUINewContentCellView : EnhancedScrollerCellView
    {
        protected CellData Data;

        public virtual void SetData(CellData data)
        {
            Data = data;
        }
    }

    public class HubUINewContentCellViewHeader : HubUINewContentCellView
    {
        [SerializeField] private Text _SectionText;
        [SerializeField] private Text _ShadowText;
        [SerializeField] private RectTransform _BgImage;
        [SerializeField] private RectTransform _FgImage;

        /// <summary>
        /// Margin added to the text width; with text 180 wide and the default 50, both images
        /// become 230 wide and keep their own heights.
        /// </summary>
        [SerializeField] private float _SizeThreshold = 50;

        private HeaderData _HeaderData;
        private Coroutine _ResizeCourotine;

        public override void SetData(CellData data)
        {
            base.SetData(data);

            // Any other CellData subclass leaves _HeaderData null, and the previous title stays on
            // screen.
            _HeaderData = data as HeaderData;

            if (_HeaderData != null)
            {
                _SectionText.text = _ShadowText.text = _HeaderData.Category;
            }
        }

        private void OnEnable()
        {
            // Stopping a resize that is still running keeps two coroutines from writing the image
            // sizes when the view is re-enabled within a frame.
            if (_ResizeCourotine != null)
            {
                StopCoroutine(_ResizeCourotine);
            }

            _ResizeCourotine = StartCoroutine(SetImageSizeToFitText());
        }

        /// <summary>
        /// We need to wait a frame before the section text width is updated.
        /// </summary>
        IEnumerator SetImageSizeToFitText()
        {
            yield return null;

            float newWidth = _SectionText.rectTransform.sizeDelta.x + _SizeThreshold;
            float currentHeight;

            currentHeight = _BgImage.sizeDelta.y;
            _BgImage.sizeDelta = new Vector2(newWidth, currentHeight);
            
            currentHeight = _FgImage.sizeDelta.y;
            _FgImage.sizeDelta = new Vector2(newWidth, currentHeight);

            // Clearing the handle lets the next OnEnable skip StopCoroutine.
            _ResizeCourotine = null;
        }
    }
}

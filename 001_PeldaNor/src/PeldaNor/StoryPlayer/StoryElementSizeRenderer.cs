/*
 * Turns a StoryElementSize into the RectTransform's size. An absolute axis has its number written
 * into sizeDelta, while a fit-content axis is handed to a ContentSizeFitter set to preferred size.
 * Runs at runtime through RenderSize and in the editor through OnValidate.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.StoryPlayer
{
    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public class StoryElementSizeRenderer : MonoBehaviour
    {
        public StoryElementSize Size;

        private RectTransform RectTransform;
        
        private void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
        }

        private void OnValidate()
        {
            Render();
        }

        public void RenderSize(StoryElementSize Size)
        {
            this.Size = Size;
            Render();
        }

        private void Render()
        {
            // OnValidate can run in the editor before Awake has cached the RectTransform, so it is
            // looked up here when missing.
            if (RectTransform == null) RectTransform = GetComponent<RectTransform>();
            ContentSizeFitter fitter = gameObject.EnsureComponent<ContentSizeFitter>();

            // Starts from the current size, so a fit-content axis keeps whatever the fitter last
            // set. Example: an absolute width of 400 with a fit-content height sets x to 400 and
            // leaves y to the fitter.
            var newSize = RectTransform.sizeDelta;

            if (Size.WidthType == StoryElementSizeType.FitContent)
            {
                fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            else
            {
                fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                newSize.x = Size.Width;
            }

            if (Size.HeightType == StoryElementSizeType.FitContent)
            {
                fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            else
            {
                fitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                newSize.y = Size.Height;
            }

            if (fitter != null)
            {
                // This is necessary to make Unity recalculate minimal sizes
                gameObject.EnsureComponent<HorizontalLayoutGroup>();
            }

            RectTransform.sizeDelta = newSize;
        }

        public void Hide()
        {
        }
    }
}

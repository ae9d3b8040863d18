/*
 * Builds a page under its RectTransform: first a "Background" child with an image renderer, then
 * one child per element, with page elements first and shared elements after.
 */
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
    public class StoryLinearPageRenderer : MonoBehaviour
    {
        public StoryPage Page;
        public StoryImageResourceRenderer BackgroundImageRenderer;

        private RectTransform RectTransform;

        private void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
        }

        public void RenderPage(StoryPage page)
        {
            Page = page;

            /* render background */
            var bkgObject = RectTransform.AddChild ("Background");
            // The background renderer is added even when the page has no image; only a set image
            // is drawn, tiled and sized to the shared page size.
            var imageResourceRenderer = bkgObject.AddComponent<StoryImageResourceRenderer>();

            if (!page.BackgroundImage.IsEmpty) 
			{
                imageResourceRenderer.RenderImage(page.BackgroundImage, true);
                
                StoryElementSizeRenderer sizeRenderer = bkgObject.EnsureComponent<StoryElementSizeRenderer>();
                sizeRenderer.RenderSize(StoryPage.Size);
			}

            // One counter runs across both loops, so names stay unique: three page elements and
            // two shared ones give "Element 0" to "Element 4".
            int index = 0;
            
            /* render page elements */
            foreach (var element in page.Elements)
			{
                RenderElement(element, index);
                index += 1;
			}

            /* render shared elements */
            foreach (var element in page.SharedElements)
			{
                RenderElement(element, index);
                index += 1;
			}
        }

        private void RenderElement(StoryElement element, int index)
        {
            // The child's name carries the index; StoryElementRenderer then builds its content.
            var elementObject = RectTransform.AddChild ("Element " + index);
            var renderer = elementObject.AddComponent<StoryElementRenderer>();
            renderer.RenderElement(element);
        }
        
        public void Hide()
        {
        }
    }
}

/*
 * Renders only an element's background image, through the StoryImageResourceRenderer that
 * RequireComponent guarantees and Awake caches.
 */
using UnityEngine;

namespace PeldaNor.StoryPlayer
{
    [RequireComponent(typeof(StoryImageResourceRenderer))]
    public class StoryLinearElementRenderer : MonoBehaviour
    {
        StoryImageResourceRenderer ImageResourceRenderer;

        private void Awake()
        {
            ImageResourceRenderer = GetComponent<StoryImageResourceRenderer>();
        }

        public void RenderElement(StoryElement element)
        {
            ImageResourceRenderer.RenderImage(element.BackgroundImage);
        }

        public void Hide()
        {
        }
    }
}

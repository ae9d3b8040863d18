/*
 * Moves this object horizontally in world space to follow a UI ScrollRect's horizontal scroll.
 * Setup attaches HandleOnValueChanged to the scroll rect, and each scroll change calls Align.
 * Align maps the normalized scroll position onto a range where the child-renderer bounds line up
 * with the main camera's left or right edge. The bounds come from UpdateBoundingSize, computed in
 * Setup if still zero-sized.
 */
using UnityEngine.UI;

namespace UnityEngine
{
    public class Parallax : MonoBehaviour
    {
        public ScrollRect parallaxScrollRect;
        public Canvas canvas;
        public Bounds bounds;

        private RectTransform m_RTCanvas;

        /// <summary>
        /// Grows bounds to enclose every child Renderer. An unset bounds starts from the first
        /// child; a set one only ever expands, so calling it again keeps whatever it already held.
        /// </summary>
        public void UpdateBoundingSize()
        {
            var children = GetComponentsInChildren<Renderer>();

            foreach (var child in children)
            {
                if (!IsBoundingSizeDefined())
                    bounds = child.bounds;
                else
                    bounds.Encapsulate(child.bounds);
            }
        }

        private bool IsBoundingSizeDefined()
        {
            // A zero-sized bounds counts as unset, so bounds made only of zero-sized renderers
            // still read as undefined and get recomputed on the next Setup.
            return bounds.size != Vector3.zero;
        }

        void OnEnable()
        {
            Setup(canvas, parallaxScrollRect);
        }

        public void Setup(Canvas nCanvas, ScrollRect sRect)
        {
            if (nCanvas == null || sRect == null)
                return;

            // The listener is removed from the old scroll rect before replacing it; OnEnable calls
            // Setup each time, and without this step it would add a second listener.
            if (parallaxScrollRect != null)
            {
                parallaxScrollRect.onValueChanged.RemoveListener(HandleOnValueChanged);
            }

            parallaxScrollRect = sRect;
            canvas = nCanvas;

            m_RTCanvas = canvas.GetComponent<RectTransform>();

            if (!IsBoundingSizeDefined())
            {
                Debug.LogWarning("Forcing UpdateBoundingSize to be called. This is heavy and can be calculated in the editor");
                UpdateBoundingSize();
            }
            
            parallaxScrollRect.onValueChanged.AddListener(HandleOnValueChanged);
            Align();
        }

        void OnDisable()
        {
            if (parallaxScrollRect != null)
            {
                parallaxScrollRect.onValueChanged.RemoveListener(HandleOnValueChanged);
            }
        }

        void Align()
        {
            var cam = Camera.main;
            // The orthographic view is 2 × orthographicSize high; e.g. size 5 and aspect 1.6 give
            // a 10 × 16 view.
            var camHeight = 2f * cam.orthographicSize;
            var camWidth = camHeight * cam.aspect;

            // Clamping keeps elastic overscroll outside 0–1 from pushing the object past either
            // end.
            float normalizedPosition = Mathf.Clamp(parallaxScrollRect.normalizedPosition.x, 0f, 1f);

            // With no content, or content narrower than the canvas, nothing can scroll, so the
            // object stays pinned at the left end.
            if (parallaxScrollRect.content == null  || parallaxScrollRect.content.rect.width < m_RTCanvas.rect.width)
            {
                normalizedPosition = 0f;
            }
                // At 0 the transform sits at camera left edge minus bounds.min.x, at 1 at camera
                // right edge minus bounds.max.x; e.g. camera x 0, width 16, bounds −20..20 give 12
                // and −12, and 0.5 gives 0.
                var minX = cam.transform.position.x + (-camWidth / 2f) - bounds.min.x;
            var maxX = cam.transform.position.x + (camWidth / 2f) - bounds.max.x;

            var pos = transform.position;
            pos.x = Mathf.Lerp(minX, maxX, normalizedPosition);

            transform.position = pos;
        }

        void HandleOnValueChanged(Vector2 change)
        {
            Align();
        }

    }
}

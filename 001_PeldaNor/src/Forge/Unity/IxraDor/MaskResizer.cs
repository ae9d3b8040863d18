/*
 * Widens or narrows this object's RectTransform once in Awake, multiplying its local x scale by
 * the main camera's aspect divided by an inspector reference aspect.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class MaskResizer : MonoBehaviour
    {
        [SerializeField] private Vector2 aspectRatioReference = Vector2.one;
        private Camera mainCamera;
        private RectTransform rectTransform;
        private float previousAspectRatio;

        void Awake ()
        {
            mainCamera = Camera.main;
            rectTransform = GetComponent<RectTransform>();

            previousAspectRatio = aspectRatioReference.x / aspectRatioReference.y;

            UpdateMaskSize();
        }

        void UpdateMaskSize()
        {
            Vector2 scale = rectTransform.localScale;
            // With a 1:1 reference and a camera aspect of 1.5, an x scale of 2 becomes 3, and
            // matching aspects multiply by 1.
            scale.x *= mainCamera.aspect / previousAspectRatio;
            rectTransform.localScale = scale;

            previousAspectRatio = mainCamera.aspect;
        }
    }
}

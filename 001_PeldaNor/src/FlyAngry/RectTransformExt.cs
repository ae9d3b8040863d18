/*
 * Returns a world-space Rect that starts at the RectTransform's first world corner and whose size
 * is its rect size multiplied per axis by scale.
 */
using UnityEngine;

namespace FlyAngry
{
    public static class RectTransformExt
    {
        public static Rect GetWorldRect(RectTransform rt, Vector2 scale)
        {
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);


            var ratio = scale;
            // GetWorldCorners fills the array starting at the bottom-left corner.
            var topLeft = corners[0];
            var sizeDelta = new Vector2(ratio.x * rt.rect.size.x, ratio.y * rt.rect.size.y);
            return new Rect(topLeft, sizeDelta);
        }
    }
}

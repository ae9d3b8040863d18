using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// A round mark of Radius in the middle of a square tile of Size units, repeated over the board
    /// by HexBrushPattern.
    /// </summary>
    public class HexBrush
    {
        public float Size;
        public float Radius;

        public HexBrush(float size, float radius)
        {
            Size = size;
            Radius = radius;
        }

        public bool Contains(Vector2 point)
        {
            Vector2 centre = new Vector2(Size * 0.5f, Size * 0.5f);
            Vector2 p = new Vector2(point.x < 0 ? point.x + Size : point.x, point.y < 0 ? point.y + Size : point.y);
            return (p - centre).sqrMagnitude <= Radius * Radius;
        }
    }
}

/*
 * Multiplies q and r by the Orientation's forward matrix (f0 to f3), scales the result by size and
 * adds origin. The reverse path takes off origin and size, applies the inverse matrix (b0 to b3)
 * and snaps the result to a cell with Hex.Round.
 */
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// Turns axial hex coordinates into board positions and back, for pointy or flat cells of the
    /// given size around the given origin.
    /// </summary>
    public class HexLayout
    {
        public static readonly Orientation Pointy = new Orientation(Mathf.Sqrt(3f), Mathf.Sqrt(3f) / 2f, 0f, 3f / 2f,
            Mathf.Sqrt(3f) / 3f, -1f / 3f, 0f, 2f / 3f, 0.5f);
        public static readonly Orientation Flat = new Orientation(3f / 2f, 0f, Mathf.Sqrt(3f) / 2f, Mathf.Sqrt(3f),
            2f / 3f, 0f, -1f / 3f, Mathf.Sqrt(3f) / 3f, 0f);

        public readonly Orientation orientation;
        public readonly Vector2 size;
        public readonly Vector2 origin;

        public HexLayout(Orientation orientation, Vector2 size, Vector2 origin)
        {
            this.orientation = orientation;
            this.size = size;
            this.origin = origin;
        }

        public static Vector3 HexToPixel(HexLayout layout, Hex hex)
        {
            Orientation m = layout.orientation;
            // Example: with Pointy, size (1, 1) and origin zero, Hex(0, 1) gives x ≈ 0.866 and y =
            // 1.5.
            float x = (m.f0 * hex.q + m.f1 * hex.r) * layout.size.x;
            float y = (m.f2 * hex.q + m.f3 * hex.r) * layout.size.y;
            // Positions always lie in the z = 0 plane.
            return new Vector3(x + layout.origin.x, y + layout.origin.y, 0f);
        }

        public static Hex PixelToHex(HexLayout layout, Vector2 p)
        {
            Orientation m = layout.orientation;
            float px = (p.x - layout.origin.x) / layout.size.x;
            float py = (p.y - layout.origin.y) / layout.size.y;
            float q = m.b0 * px + m.b1 * py;
            float r = m.b2 * px + m.b3 * py;
            // The fractional q and r usually fall between cells, and rounding picks the nearest
            // one. Example: with Pointy and the same layout, (0.866, 1.5) gives q = 0 and r = 1.
            return Hex.Round(q, r);
        }
    }
}

/*
 * Resizes a texture in place. Each destination pixel maps back to a fractional source position and
 * is blended from its four neighbours. The texture is then resized, refilled and applied, and the
 * callback receives the same object.
 */
using System;
using UnityEngine;

namespace PriteVik
{
    /// <summary>
    /// Rescales a texture's pixels with bilinear filtering and hands the resized texture on.
    /// </summary>
    public static class MPTextureScale
    {
        public static void Bilinear(Texture2D tex, int newWidth, int newHeight, Action<Texture2D> onScaled)
        {
            Color[] src = tex.GetPixels();
            int w = tex.width, h = tex.height;
            Color[] dst = new Color[newWidth * newHeight];
            // Corners map onto corners: scaling width 5 to 3 gives a ratio of 2, so x 0, 1 and 2
            // read source x 0, 2 and 4. A one-pixel target samples column 0.
            float ratioX = newWidth > 1 ? (w - 1f) / (newWidth - 1f) : 0f;
            float ratioY = newHeight > 1 ? (h - 1f) / (newHeight - 1f) : 0f;
            for (int y = 0; y < newHeight; y++)
            {
                float fy = y * ratioY;
                int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, h - 1);
                for (int x = 0; x < newWidth; x++)
                {
                    float fx = x * ratioX;
                    int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, w - 1);
                    Color top = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], fx - x0);
                    Color bottom = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], fx - x0);
                    dst[y * newWidth + x] = Color.Lerp(bottom, top, fy - y0);
                }
            }
            tex.Resize(newWidth, newHeight);
            tex.SetPixels(dst);
            tex.Apply();
            onScaled?.Invoke(tex);
        }
    }
}

// Stand-in for OpenCvSharp.Unity (the "OpenCV plus Unity" helper): TextureToMat copying a Texture2D's pixels into an OpenCvSharp Mat.
using System.Runtime.InteropServices;
using UnityEngine;

namespace OpenCvSharp
{
    public static partial class Unity
    {
        /// <summary>
        /// A BGRA Mat of the texture's pixels, top row first (Unity keeps the bottom row first).
        /// The callers pass no conversion settings.
        /// </summary>
        public static Mat TextureToMat(Texture2D texture, object parameters = null)
        {
            int w = texture.width, h = texture.height;
            Color32[] pixels = texture.GetPixels32();
            var bytes = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[y * w + x];
                    int i = row + x * 4;
                    bytes[i] = c.b;
                    bytes[i + 1] = c.g;
                    bytes[i + 2] = c.r;
                    bytes[i + 3] = c.a;
                }
            }

            var mat = new Mat(h, w, MatType.CV_8UC4);
            if (bytes.Length > 0) Marshal.Copy(bytes, 0, mat.Data, bytes.Length);
            return mat;
        }
    }
}

// Stand-in for ZXing.Net's Unity build (BarcodeReader reading UnityEngine.Color32 pixels): the served ZXing.Net core reader over the pixels' luminance.
using UnityEngine;

namespace ZXing
{
    /// <summary>The core reader (AutoRotate, Options) with the Unity decode form the scanners call.</summary>
    public partial class BarcodeReader : BarcodeReaderGeneric
    {
        /// <summary>Decodes a frame of width x height pixels as a camera texture gives them; null when no code is found.</summary>
        public Result Decode(Color32[] pixels, int width, int height)
        {
            if (pixels == null || pixels.Length < width * height) return null;
            var bytes = new byte[width * height * 4];
            for (int i = 0; i < width * height; i++)
            {
                bytes[i * 4] = pixels[i].r;
                bytes[i * 4 + 1] = pixels[i].g;
                bytes[i * 4 + 2] = pixels[i].b;
                bytes[i * 4 + 3] = pixels[i].a;
            }
            return Decode(new RGBLuminanceSource(bytes, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
        }
    }
}

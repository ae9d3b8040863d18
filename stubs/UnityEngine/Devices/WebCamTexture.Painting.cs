// Stand-in for UnityEngine.WebCamTexture (photo paint): a block of the current frame, blank as the device gives no frames.
namespace UnityEngine
{
    public partial class WebCamTexture
    {
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return new Color[blockWidth * blockHeight]; }
    }
}

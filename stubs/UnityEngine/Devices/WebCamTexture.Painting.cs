// Stand-in for UnityEngine.WebCamTexture (photo paint): a block of the current frame (the host's image, else blank).
namespace UnityEngine
{
    public partial class WebCamTexture
    {
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            return s_Image != null ? s_Image.GetPixels(x, y, blockWidth, blockHeight) : new Color[blockWidth * blockHeight];
        }
    }
}

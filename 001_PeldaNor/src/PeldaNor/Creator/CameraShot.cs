using UnityEngine;

namespace PeldaNor.Creator
{
    /// <summary>
    /// Renders its camera once into a render texture of the asked size and returns it.
    /// </summary>
    public class CameraShot : MonoBehaviour
    {
        private RenderTexture _RenderTexture;

        public Texture TakeScreenshot(int resWidth, int resHeight)
        {
            var shotCamera = GetComponent<Camera>();
            if (_RenderTexture == null)
            {
                _RenderTexture = new RenderTexture(resWidth, resHeight, 24);
            }
            shotCamera.targetTexture = _RenderTexture;
            shotCamera.Render();
            shotCamera.targetTexture = null;
            return _RenderTexture;
        }
    }
}

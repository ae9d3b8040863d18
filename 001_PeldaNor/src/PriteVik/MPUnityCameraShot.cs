/*
 * Renders the attached camera once into a render texture and returns it. The texture is created at
 * the first call's size and reused afterwards, so later calls change only the camera's aspect
 * ratio.
 */
using UnityEngine;

namespace PriteVik
{
    public class MPUnityCameraShot : MonoBehaviour
    {
    
        private RenderTexture _RenderTexture;
        private Texture2D _ScreenshotTexture;
    
        public Texture TakeScreenshot(int resWidth, int resHeight)
        {
            var camera = GetComponent<Camera>();
            camera.gameObject.SetActive(true);
            camera.aspect = (float) resWidth/ (float) resHeight;

            if (_RenderTexture == null)
            {
                _RenderTexture = new RenderTexture(resWidth, resHeight, 24);
            }
        
            camera.targetTexture = _RenderTexture;
            camera.Render();
            RenderTexture.active = _RenderTexture;

            // Clearing the target and deactivating the object again means the camera renders only
            // inside this call. The same texture object is overwritten by the next shot.
            camera.targetTexture = null;
            RenderTexture.active = null;
            camera.gameObject.SetActive(false);
        
            return _RenderTexture;
        }
    
    }
}

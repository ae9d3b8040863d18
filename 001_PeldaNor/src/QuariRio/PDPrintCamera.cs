/*
 * Captures what a dedicated camera sees as an OpenCV Mat for shape classification. Start picks the
 * lowest layer in the camera's culling mask as TargetLayer, and callers move an object to that
 * layer for the capture. PrintObjectToTexture renders the camera into its target texture and reads
 * back a screen-sized region. It then restores the active render texture and renders the main
 * camera again.
 */
using MKExternal;
using UnityEngine;
using UnityEngine.UI;

namespace QuariRio
{
    [RequireComponent(typeof(Camera))]
    public class PDPrintCamera : MonoBehaviour
    {
        public RawImage DebugImage;
        private Camera _Camera;
        public Camera MainCamera;
        public GameObject PrintCanvas;
        public int TargetLayer { get; private set; }
        private int _PrintCanvasLayer;
        
        // Use this for initialization
        void Start ()
        {
            _Camera = GetComponent<Camera>();

            TargetLayer = -1;
            for (int iLayer = 0; iLayer < 32; iLayer++)
            {
                // For a culling mask with layers 5 and 8 set, the loop stops at 5.
                if ((_Camera.cullingMask & (1 << iLayer)) > 0)
                {
                    TargetLayer = iLayer;
                    break;
                }
            }

            if (TargetLayer < 0) throw new System.ArgumentException("Camera from Print Object Camera must show objects of at least one layer!");

            if (PrintCanvas != null)
            {
                _PrintCanvasLayer = PrintCanvas.layer;
            }
        }

        public OpenCvSharp.Mat PrintObjectToTexture(bool includeUI = false)
        {
            if (includeUI)
            {
                // Optionally puts the print canvas on the target layer for the capture; its own
                // layer is restored afterwards.
                PrintCanvas.layer = TargetLayer;
            }
            
            RenderTexture currentRenderTexture = RenderTexture.active;
            RenderTexture.active = _Camera.targetTexture;
            _Camera.Render();
 
            Texture2D texture = new Texture2D(Screen.width, Screen.height);
            // ReadPixels copies from RenderTexture.active, which is why the camera's texture is
            // made active first.
            texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            texture.Apply();

            RenderTexture.active = currentRenderTexture;
            
            if (MainCamera != null)
            {
                MainCamera.Render();
            }
            else
            {
                Camera.main.Render();
            }
            
            if (includeUI)
            {
                PrintCanvas.layer = _PrintCanvasLayer;
            }
            OpenCvSharp.Mat mat = OpenCvSharp.Unity.TextureToMat(texture);
            Destroy(texture);
            return mat;
        }
    }
}

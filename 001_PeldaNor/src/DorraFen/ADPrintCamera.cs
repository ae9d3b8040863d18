/*
 * Renders the scene through the attached camera into a picture for shape recognition. Start takes
 * the lowest layer in the camera's culling mask as TargetLayer, the layer callers move objects
 * onto before printing. PrintObjectToTexture renders into the camera's target texture, copies a
 * screen-sized region into an OpenCV Mat and then renders the main camera again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DorraFen
{
    [RequireComponent(typeof(Camera))]
    public class ADPrintCamera : MonoBehaviour
    {
        public RawImage DebugImage;


        // Public Camera that shows everything too, used to hide made shapes
        public Camera MainCamera;
        public GameObject PrintCanvas;

        private Camera _Camera;

        private int _PrintCanvasLayer;
        
        public int TargetLayer { get; private set; }

        private void Start()
        {
            _Camera = GetComponent<Camera>();
            TargetLayer = -1;
            // Example: a culling mask of 0b1100 skips layers 0 and 1 and gives TargetLayer 2; an
            // empty mask leaves -1 and Start throws.
            for (int i = 0; i < 32; i++)
            {
                if ((_Camera.cullingMask & (1 << i)) <= 0) continue;
                TargetLayer = i;
                break;
            }

            if (TargetLayer < 0) throw new ArgumentException("Camera from Print Object Camera must show objects of at least one layer!");

            if (PrintCanvas != null)
                _PrintCanvasLayer = PrintCanvas.layer;
        }

        public OpenCvSharp.Mat PrintObjectToTexture(bool includeUI = false)
        {
            if (includeUI)
            {
                // With includeUI the canvas joins the target layer for this print only; the layer
                // saved in Start is put back afterwards.
                PrintCanvas.layer = TargetLayer;
            }

            RenderTexture prevRenderTexture = RenderTexture.active;
            RenderTexture.active = _Camera.targetTexture;
            _Camera.Render();


            Texture2D tex = new Texture2D(Screen.width, Screen.height);
            // ReadPixels reads from RenderTexture.active, so the swap above picks the source, and
            // the previous active texture is restored right after.
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tex.Apply();

            RenderTexture.active = prevRenderTexture;

            //  Restore layer to original render cam layer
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

            OpenCvSharp.Mat mat = OpenCvSharp.Unity.TextureToMat(tex, null);
            Destroy(tex);

            return mat;
        }
    }
}

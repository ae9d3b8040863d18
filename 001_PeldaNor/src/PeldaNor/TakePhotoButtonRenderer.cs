/*
 * On click, saves the current free drawing combined with an overlay as a JPEG. It then either adds
 * the file to the device gallery or, once a parent gate passes, sends it by email. The takingPhoto
 * flag keeps a second capture coroutine from starting, and both the refused-gate exit and the
 * normal end clear it. After saving it triggers a flash, unloads unused assets and dispatches
 * CREATOR_OPEN_DRAWING. The email case uses one fixed file name, and that file is deleted when the
 * component is destroyed.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.EventSystems;
using Flux;

namespace PeldaNor
{
    public class TakePhotoButtonRenderer : MonoBehaviour, IPointerClickHandler
    {
        Texture2D screenShotTexture;
        public Animator flashAnimator;

        public int resWidth = 1920;
        public int resHeight = 1080;


        private bool takingPhoto;

        public Texture2D OverlayTex;

        public bool SendByEmail;
        private string MailFilename;

        void Start()
        {
            string path = Application.persistentDataPath;
            path = DeviceUtils.GetAlbumStoragePath("PeldaNor");
            // The email file name is fixed, so each emailed photo overwrites the last one.
            MailFilename = System.IO.Path.Combine(path, "screenshot_mk.jpg");
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (takingPhoto == false)
            {
                StartCoroutine(TakeScreenshot());
            }
        }

        IEnumerator TakeScreenshot()
        {
            takingPhoto = true;

            if (SendByEmail)
            {

                var gateResult = this.StartCoroutine<bool>(ShowGate());

                yield return gateResult.coroutine;

                // A refused gate ends the coroutine before anything is captured or written.
                if (gateResult.Value == false)
                {
                    takingPhoto = false;

                    yield break;
                }
            }

            Texture2D combinedTex = CombineTextures(Creator.CreatorStore.Instance.DrawingPageRenderer.CurFDR.DrawingTexture, OverlayTex);



            byte[] bytes = combinedTex.EncodeToJPG();

            string path = Application.persistentDataPath;

            path = DeviceUtils.GetAlbumStoragePath("PeldaNor");

            string filename;
            if (SendByEmail)
            {
                filename = MailFilename;
            }
            else
            {
                // Gallery saves get a yyyyMMddHHmmss timestamp in the name, so each capture is
                // kept as its own file.
                filename = System.IO.Path.Combine(path, "screenshot_mk_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg"); 
            }

            System.IO.File.WriteAllBytes(filename, bytes);

            if (SendByEmail == false)
            {
                DeviceUtils.SaveImageToGallery(filename); //This only works on the device
            }

            flashAnimator.SetTrigger("Flash");

            if (SendByEmail)
            {
                DeviceUtils.NativeSendMail("Email Title", "Message", string.Empty, filename);
            }
            combinedTex = null;

            takingPhoto = false;


            Resources.UnloadUnusedAssets();

            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_OPEN_DRAWING));
        }

        void OnDestroy()
        {
            if (System.IO.File.Exists(MailFilename))
            {
                // Delete failures are swallowed so teardown carries on.
                try
                {
                    System.IO.File.Delete(MailFilename);
                }
                catch { }
            }
        }

        /// <summary>
        /// Copies the drawing into a readable Texture2D and writes each overlay pixel with non-zero
        /// alpha over it, aligned to the right edge and starting at y 0. A 1920x1080 drawing with a
        /// 400x200 overlay covers x 1520..1919, y 0..199.
        /// </summary>
        Texture2D CombineTextures(Texture mainTex, Texture2D overlayTex)
        {

            Vector2 startPosition = new Vector2(mainTex.width - overlayTex.width, mainTex.height - overlayTex.height);

            Texture2D tex = GetPixels(mainTex);

            for (int x = 0; x < overlayTex.width; x++)
            {
                for (int y = 0; y < overlayTex.height; y++)
                {
                    Color pixelColor = overlayTex.GetPixel(x, y);
                    if (pixelColor.a > 0)
                    {
                        tex.SetPixel(x + (int)startPosition.x, y, pixelColor);
                    }
                }
            }
            tex.Apply();

            return tex;
        }

        /// <summary>
        /// Reads the texture back into a new ARGB32 Texture2D without mipmaps. A RenderTexture is
        /// read directly; anything else is first blitted into a temporary one of the same size.
        /// </summary>
        Texture2D GetPixels(Texture img)
        {

            Texture2D texture2D = new Texture2D(img.width, img.height, TextureFormat.ARGB32, false);
            RenderTexture currentRT;
            if (img is RenderTexture)
            {
                currentRT = img as RenderTexture;
                RenderTexture.active = currentRT;
            }
            else
            {

                currentRT = RenderTexture.GetTemporary(img.width, img.height);
                Graphics.Blit(img, currentRT);
                RenderTexture.active = currentRT;
            }


            texture2D.ReadPixels(new Rect(0, 0, img.width, img.height), 0, 0);
            texture2D.Apply();

            RenderTexture.active = null;

            return texture2D;
        }
        

        /// <summary>
        /// Waits for the ParentGate instance, runs its gate, and yields the gate's bool last, which
        /// TakeScreenshot reads through gateResult.Value.
        /// </summary>
        IEnumerator ShowGate()
        {
            var rp = this.StartCoroutine<ParentGate>(ParentGate.WaitForInstance());
            yield return rp.coroutine;
            var result = this.StartCoroutine<bool>(ParentGate.Instance.ShowGate());
            yield return result.coroutine;
            yield return result.Value;
        }
    }
}

/*
 * Wraps a ScreenshotManager. TakePhoto refreshes the capture and passes the game-view texture to a
 * callback as a sprite. SaveScreenshotToAlbum exports the capture to files and then dispatches
 * PhotoSaved. Both wait 0.1 seconds in a coroutine before they read or export.
 */
using AlmostEngine.Screenshot;
using FluxUnity;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace Emoji {
    public class EmojiPhotoHelper : MonoBehaviour {

        [SerializeField]
        private ScreenshotManager _ScreenshotManager;

        public void TakePhoto(UnityAction<Sprite> callBack) {
            _ScreenshotManager.UpdateAll();
            StartCoroutine(WaitAndSetScreenShotPreview(callBack));
        }

        public void SaveScreenshotToAlbum() {
            StartCoroutine(WaitAndSaveScreenShot());
        }

        private IEnumerator WaitAndSetScreenShotPreview(UnityAction<Sprite> callBack) {
            // The 0.1 s wait falls between UpdateAll in TakePhoto and reading the texture.
            yield return new WaitForSeconds(0.1f);
            var tex = _ScreenshotManager.m_GameViewResolution.m_Texture as Texture2D;
            // The sprite covers the whole texture, and Vector2.zero puts its pivot at the
            // bottom-left corner.
            var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            
            callBack(sprite);
        }

        private IEnumerator WaitAndSaveScreenShot() {
            yield return new WaitForSeconds(0.1f);
            _ScreenshotManager.ExportAllToFiles();
            // PhotoSaved is sent only after a second 0.1 s wait that follows the export.
            yield return new WaitForSeconds(0.1f);
            EMDispatcher.Instance.Dispatch(new PhotoSaved());
        }
     
    }
}

/*
 * Captures the game view through the screenshot manager for a preview sprite and exports captures
 * to files. TakePhoto refreshes the capture and hands the resulting sprite to the caller's
 * callback after a short delay. SaveScreenshotToAlbum exports, then dispatches RalvovikPhotoSaved.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using FluxUnity;

namespace Cynero.MK.Ralvovik
{
    public class RalvovikPhotoHelper : MonoBehaviour
    {
        [SerializeField] private AlmostEngine.Screenshot.ScreenshotManager _ScreenshotManager;

        public void TakePhoto(UnityAction<Sprite> callback)
        {
            _ScreenshotManager.UpdateAll();
            StartCoroutine(WaitAndSetScreenShotPreview(callback));
        }

        public void SaveScreenshotToAlbum()
        {
            StartCoroutine(WaitAndSaveScreenShot());
        }

        IEnumerator WaitAndSetScreenShotPreview(UnityAction<Sprite> callback)
        {
            // The texture is read 0.1 s after UpdateAll, not when capture is reported done.
            yield return new WaitForSeconds(0.1f);
            Texture2D texture = _ScreenshotManager.m_GameViewResolution.m_Texture;
            // Pivot Vector2.zero puts the sprite's pivot at its bottom-left corner; the rect
            // covers the whole texture.
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            callback(sprite);
        }

        IEnumerator WaitAndSaveScreenShot()
        {
            // RalvovikPhotoSaved is sent after a fixed 0.1 s delay, not when the export is confirmed
            // finished.
            yield return new WaitForSeconds(0.1f);
            _ScreenshotManager.ExportAllToFiles();
            yield return new WaitForSeconds(0.1f);
            LanririxDispatcher.Instance.Dispatch(new RalvovikPhotoSaved());
        }
    }
}

/*
 * Every public loader goes through LoadTexture, which asks the cache manager for the texture and
 * answers through callbacks. A placeholder, if one is given, is set at once; the loaded texture
 * replaces it later, unless the target is gone or the url was cancelled in the meantime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNor
{
    /// <summary>
    /// Loads images by url through the cache into UI images, raw images and sprite renderers. A
    /// load cancelled by url before it finishes leaves its target as it was.
    /// </summary>
    public static partial class ImageHelper
    {
        /// <summary>
        /// Holds urls whose pending result is to be dropped. LoadTexture clears a url's mark when a
        /// load starts and uses it up when that load's result or failure arrives.
        /// </summary>
        private static readonly HashSet<string> _Cancelled = new HashSet<string>();

        public static void LoadSpriteIntoImage(this Image image, string url, Sprite placeholder = null, SpriteMeshType meshType = SpriteMeshType.FullRect, UnityAction callback = null)
        {
            if (placeholder != null)
                image.sprite = placeholder;
            LoadTexture(url, texture =>
            {
                // A destroyed Image compares equal to null in Unity, so a target that is gone
                // before the load returns is left alone.
                if (image == null)
                    return;
                // Builds a sprite over the whole texture, pivoted at its centre, at 100 pixels per
                // unit.
                image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0, meshType);
                callback?.Invoke();
            }, null);
        }

        public static void LoadSprite(SpriteRenderer renderer, string url, UnityAction onLoaded, UnityAction onFailed = null, Sprite placeholder = null, SpriteMeshType meshType = SpriteMeshType.FullRect, Vector2? pivot = null, bool forceReload = false, float pixelsPerUnit = 100f)
        {
            if (placeholder != null)
                renderer.sprite = placeholder;
            // Unloads first, so that the cache reads the image again.
            if (forceReload)
                UnloadImage(url);
            LoadTexture(url, texture =>
            {
                if (renderer == null)
                    return;
                // With no pivot given, the sprite is pivoted at its centre.
                renderer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), pivot ?? new Vector2(0.5f, 0.5f), pixelsPerUnit, 0, meshType);
                onLoaded?.Invoke();
            }, onFailed);
        }

        public static void LoadIntoRawImage(RawImage image, string imageUrl, Texture noPhotoPlaceholder = null, Text textMessage = null, UnityAction callback = null)
        {
            if (noPhotoPlaceholder != null)
                image.texture = noPhotoPlaceholder;
            LoadTexture(imageUrl, texture =>
            {
                if (image == null)
                    return;
                image.texture = texture;
                // The message is hidden once a real texture has arrived.
                if (textMessage != null)
                    textMessage.gameObject.SetActive(false);
                callback?.Invoke();
            }, null);
        }

        /// <summary>
        /// Drops the result of a load of this url that is still running.
        /// </summary>
        public static void CancelLoadImage(string url)
        {
            // An empty url is ignored, since LoadTexture never starts a load for one.
            if (!string.IsNullOrEmpty(url))
                _Cancelled.Add(url);
        }

        /// <summary>
        /// Frees the images held in memory; the next load reads them again.
        /// </summary>
        public static void UnloadImage(string url)
        {
            UnitySingleton<Cache.CacheManager>.Instance.ClearMemCache();
        }

        private static void LoadTexture(string url, UnityAction<Texture2D> onLoaded, UnityAction onFailed)
        {
            // A null or empty url fails at once; LoadSpriteIntoImage and LoadIntoRawImage pass no
            // onFailed, so for them nothing happens.
            if (string.IsNullOrEmpty(url))
            {
                onFailed?.Invoke();
                return;
            }
            // Clearing the mark here means a cancel made before this call has no effect on it;
            // only a cancel made while the load runs counts.
            _Cancelled.Remove(url);
            UnitySingleton<Cache.CacheManager>.Instance.LoadResource(url, MKExternal.ResourceType.Texture2D,
                (id, resource) =>
                {
                    // Remove is true only when a cancel was recorded, and it uses up the mark.
                    // Example: CancelLoadImage("a") while "a" loads, then its texture arrives:
                    // onLoaded is skipped, and the next load of "a" runs as usual.
                    if (!_Cancelled.Remove(url))
                        onLoaded((Texture2D)resource);
                },
                id =>
                {
                    if (!_Cancelled.Remove(url))
                        onFailed?.Invoke();
                });
        }
    }
}

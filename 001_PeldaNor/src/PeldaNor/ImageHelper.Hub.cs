using UnityEngine;
using UnityEngine.Events;

namespace PeldaNor
{
    /// <summary>
    /// Loads a texture for a cell or panel owned by a game object; nothing is handed back once the
    /// owner is destroyed.
    /// </summary>
    public static partial class ImageHelper
    {
        public static void LoadImage(GameObject owner, string url, string placeholderUrl, UnityAction<Texture2D> onLoaded, UnityAction onFailed, bool force = false)
        {
            if (force)
                UnloadImage(url);
            if (!string.IsNullOrEmpty(placeholderUrl))
            {
                LoadTexture(placeholderUrl, texture =>
                {
                    if (owner != null)
                        onLoaded?.Invoke(texture);
                }, null);
            }
            LoadTexture(url, texture =>
            {
                if (owner != null)
                    onLoaded?.Invoke(texture);
            }, () =>
            {
                if (owner != null)
                    onFailed?.Invoke();
            });
        }
    }
}

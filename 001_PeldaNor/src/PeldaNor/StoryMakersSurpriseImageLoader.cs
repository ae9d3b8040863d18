using ResourceType = MKExternal.ResourceType;
using PeldaNor.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    /// <summary>
    /// Loads a surprise picture by url through the cache and puts it into an Image once it arrives.
    /// </summary>
    public class StoryMakersSurpriseImageLoader : UnitySingleton<StoryMakersSurpriseImageLoader>
    {
        /// <summary>The toys a child has from the start: their "local://" pictures come from here, not the cache.</summary>
        public StoryMakersLocalSurpriseDatabase LocalSurpriseDatabase;

        public void LoadSpriteIntoImage(Image image, string url)
        {
            if (image == null || string.IsNullOrEmpty(url))
            {
                return;
            }
            if (url.StartsWith("local://"))
            {
                image.sprite = LocalSurpriseDatabase.LoadSurpriseImageWithImageURL(url);
                return;
            }
            CacheManager.Instance.LoadResource(url, ResourceType.Texture, (id, textureObj) =>
            {
                var texture = textureObj as Texture2D;
                if (image != null && texture != null)
                {
                    image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
                }
            }, id => Debug.LogWarning("StoryMakers: surprise image failed " + url));
        }

        public void CancelLoadImage(string url)
        {
            CacheManager.Instance.CancelResource(url);
        }
    }
}

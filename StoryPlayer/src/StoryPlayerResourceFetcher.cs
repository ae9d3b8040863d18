/*
 * Acts as the scene's resource fetcher: it registers itself with
 * StoryPlayerResourceFetcherProvider on Awake. It turns each image or sound request into an asset
 * bundle manager call that passes GlobalResourceVersion as the bundle version. Preload methods
 * only make sure the bundle is loaded, while load methods also return typed objects, with the
 * object type taken from the callback's parameter.
 */
using System;
using UnityEngine;

namespace StoryPlayer
{
    /// <summary>
    /// Implementation of IStoryPlayerResourceFetcher that handles the loading of media assets.
    /// </summary>
    public class StoryPlayerResourceFetcher : MonoBehaviour, IStoryPlayerResourceFetcher
    {
        /// <summary>
        /// Must be assigned before any request, since each request method calls it directly.
        /// </summary>
        public StoryPlayerAssetBundleManager StoryPlayerAssetBundleManager;
        public int GlobalResourceVersion { get; set; }
        void Awake()
        {
            StoryPlayerResourceFetcherProvider.ResourceFetcher = this;
        }

        void OnDestroy()
        {
            // Clears the provider only if it still points here, so a fetcher registered later
            // stays in place.
            if (StoryPlayerResourceFetcherProvider.ResourceFetcher == this)
            {
                StoryPlayerResourceFetcherProvider.ResourceFetcher = null;
            }
        }
        public void PreloadSound(string url, Action OnSucess, Action<string> OnFailure)
        {
            StoryPlayerAssetBundleManager.PreloadAssetBundle(url, GlobalResourceVersion, OnSucess, OnFailure);
        }
        
        public void PreloadImage(string url, Action OnSucess, Action<string> OnFailure)
        {
            StoryPlayerAssetBundleManager.PreloadAssetBundle(url, GlobalResourceVersion, OnSucess, OnFailure);
        }

        public void LoadSound(string url, string assetName, string objectName, Action<AudioClip> OnSucess, Action<string> OnFailure)
        {
            StoryPlayerAssetBundleManager.LoadObjectFromAssetBundle(url, assetName,  objectName, GlobalResourceVersion, OnSucess, OnFailure);
        }
        
        
        public void LoadImageAsSprite(string url, string assetName, string objectName, Action<Sprite> OnSucess, Action<string> OnFailure)
        {
            StoryPlayerAssetBundleManager.LoadObjectFromAssetBundle(url, assetName, objectName, GlobalResourceVersion,OnSucess, OnFailure);
        }

        public void LoadImageAsTexture(string url, string assetName, Action<Texture2D> OnSucess, Action<string> OnFailure)
        {
            // Passes no object name, so the result is the first asset loaded under assetName.
            StoryPlayerAssetBundleManager.LoadObjectFromAssetBundle(url, assetName, null, GlobalResourceVersion, OnSucess, OnFailure);
        }
        
        
        /// <summary>
        /// Returns only sprites whose names appear in spriteNamesInsideTexture, and fails if none
        /// match.
        /// </summary>
        public void LoadImagesAsSprites(string url, string assetName, string[] spriteNamesInsideTexture, Action<Sprite[]> OnSucess, Action<string> OnFailure)
        {
            StoryPlayerAssetBundleManager.LoadObjectsFromAssetBundle(url, assetName, spriteNamesInsideTexture, GlobalResourceVersion, OnSucess, OnFailure);
        }
    }
}

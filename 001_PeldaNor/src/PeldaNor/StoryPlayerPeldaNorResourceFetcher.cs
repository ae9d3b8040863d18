/*
 * Supplies the story player with sounds and images from CacheManager by registering itself as the
 * global fetcher on Awake. Each method forwards the URL and resource type and adapts the cache
 * callbacks, dropping the id argument.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;
using PeldaNor.Cache;

namespace PeldaNor {
	public class StoryPlayerPeldaNorResourceFetcher : MonoBehaviour, IStoryPlayerResourceFetcher {

		private void Awake() {
			StoryPlayerResourceFetcherProvider.ResourceFetcher = this;
		}

		private void OnDestroy() {
			// Clears the provider only if it still points at this instance, so a fetcher
			// registered later is not removed.
			if (StoryPlayerResourceFetcherProvider.ResourceFetcher == this)
				StoryPlayerResourceFetcherProvider.ResourceFetcher = null;
		}

		public void PreloadSound (string url, System.Action OnSucess, System.Action OnFailure) {
			CacheManager.Instance.PreloadResource (url, ResourceType.AUDIO, (id, _) => OnSucess (), (id) => OnFailure ());
		}

		public void PreloadImage (string url, System.Action OnSucess, System.Action OnFailure) {
			CacheManager.Instance.PreloadResource (url, ResourceType.TEXTURE, (id, _) => OnSucess (), (id) => OnFailure ());
		}
		
		public void LoadSound (string url, System.Action<AudioClip> OnSucess, System.Action OnFailure) {
			// The loaded object is cast directly, so a resource of another type throws
			// InvalidCastException inside the callback.
			CacheManager.Instance.LoadResource (url, ResourceType.AUDIO, (id, clipObj) => OnSucess ((AudioClip) clipObj), (id) => OnFailure ());
		}

		public void LoadImage (string url, System.Action<Texture2D> OnSucess, System.Action OnFailure) {
			CacheManager.Instance.LoadResource (url, ResourceType.TEXTURE, (id, clipObj) => OnSucess ((Texture2D) clipObj), (id) => OnFailure ());
		}
	}
}

/*
 * Waits for a download to start, then loads the Download prefab from the content_download asset
 * bundle. It instantiates the prefab and destroys its own object, which also unregisters it.
 */
using AssetBundles;
using Flux;
using System.Collections;
using UnityEngine;

namespace PeldaNor
{
	public class DownloadRendererLoader : MonoBehaviour, IFluxStoreObserver
	{
		private void Start ()
		{
			// Inside namespace PeldaNor, Flux resolves to PeldaNor.Flux, so this is that
			// DownloadStore; the immediate Refresh(null) from registration is ignored.
			Flux.DownloadStore.Instance.RegisterObserver (this);
		}

		private void OnDestroy ()
		{
			Flux.DownloadStore.Instance.UnregisterObserver (this);
		}

		#region IFluxStoreObserver implementation
		public void Refresh (IFluxEvent refreshEvent)
		{
			if (refreshEvent is DownloadStarted) {
				StartCoroutine (LoadDownloadRendererAsset ());
			}
		}
		#endregion

		#region Prefab Loader
		private IEnumerator LoadDownloadRendererAsset ()
		{
			yield return CoroutineHelper.Run(AssetBundleManager.SetupAssetBundles());

			AssetBundleLoadAssetOperation req = AssetBundleManager.LoadAssetAsync ("content_download", "Download", typeof(GameObject));
			while(req.MoveNext())
			{
				yield return null;
			}
			GameObject Prefab = req.GetAsset<GameObject>();
			GameObject.Instantiate (Prefab);
			Destroy (gameObject);
		}
		#endregion


	}
}

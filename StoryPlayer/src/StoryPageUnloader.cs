/*
 * Frees the previous page's resources after every page change or refresh. Unloading waits until
 * the loading renderer reports itself fully visible. Each non-null resource from the page loader's
 * last load operation then releases its asset bundle by URL. The resource itself is unloaded only
 * when that bundle is no longer reported as loaded.
 */
using System.Collections;
using System.Linq;
using FluxUnity;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	public class StoryPageUnloader : FluxBaseRenderer
	{
		//
		// Fields
		//
		public StoryRenderer StoryRenderer;
		public StoryPageLoader PageLoader;
		public StoryPlayerAssetBundleManager StoryPlayerAssetBundleManager;

		private bool _Unregistered;



		//
		// Methods
		//
		private void Start()
		{
			FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.RegisterObserver(this);    
		}

		private void OnDestroy()
		{
			if(!_Unregistered)
			{
				_Unregistered = true;

				if(FluxBaseMonoBehaviourStore<StoryNavigationStore>.InstanceExists)
				{
					FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.UnregisterObserver(this);  
				}
			}
		}

		public override void Refresh(IFluxEvent transition)
		{
			if((transition is PageChanged) || (transition is PageRefreshed))
			{
				StoryPage previousPage = FluxBaseMonoBehaviourStore<StoryNavigationStore>.Instance.PreviousPage;

				if (previousPage != null)
				{
					// Nothing happens when there is no previous page, as on the first page.
					StartCoroutine(UnloadPage(previousPage));
				}
			}
		}

		private void Awake()
		{
		}

		private IEnumerator UnloadPage(StoryPage page)
		{
			while( !StoryRenderer.LoadingRenderer.IsFullyVisible)
				yield return null;

			// The resource list is read after the wait, so it comes from whatever load operation
			// is last at that moment.
			var resources = PageLoader.LastLoadOperation.LoadedResources.Where(resource => resource != null);

			foreach (var resource in resources)
			{
				StoryPlayerAssetBundleManager.UnloadAssetBundle(resource.URL);

				// A bundle can still be reported as loaded after one release, and then its
				// resource is kept.
				if (!StoryPlayerAssetBundleManager.IsAssetBundleLoaded(resource.URL))
				{
					resource.Unload();
				}
			}
		}
	}
}

/*
 * Startup coroutine: it initializes Fabric and the internet checker, caps the frame rate at 60,
 * switches the catalog and planet stores to asynchronous initialization, and then touches each
 * store's Instance. It then waits for the asset bundle manifest and for the catalog store to
 * report Initialized. Only in the scene named Bootstrapscene does it then dispatch either the
 * first-avatar edit view or the catalog.
 */
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using Flux;
using PeldaNor;
using PeldaNor.Flux;
using PeldaNor.Cache;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Fabric.Runtime;

namespace PeldaNor 
{
    public class Bootstrapper : MonoBehaviour
    {
        public RawImage Image;

        IEnumerator Start()
        {
            Fabric.Runtime.Fabric.Initialize();

            Singleton<InternetChecker>.Instance.Start();
            Application.targetFrameRate = 60;

            // Set before the Instance accesses that follow, so this order matters if those
            // accesses create the stores.
            PeldaNor.Flux.CatalogStore.AsyncInitialize = true;
            global::Flux.PlanetStore.AsyncInitialize = true;

            // These locals exist only to make each store's Instance getter run; only dummy9 is
            // used, for a log line.
            AppConfigStore dummy1 = AppConfigStore.Instance;
            LanguageStore dummy2 = LanguageStore.Instance;
            UserManagerStore dummy3 = UserManagerStore.Instance;
            CatalogStore dummy4 = CatalogStore.Instance;
            SurpriseryStore dummy5 = SurpriseryStore.Instance;
            PlanetStore dummy6 = PlanetStore.Instance;
            CacheManager dummy7 = CacheManager.Instance;
            EnvironmentStore dummy8 = EnvironmentStore.Instance;
            AppNavigationStore dummy9 = AppNavigationStore.Instance;

            DebugAG.Log(dummy9.ToString());
            

            yield return StartCoroutine(SetupAssetBundles());

            // Polls once per frame; with asynchronous catalog initialization, this holds
            // navigation back until the catalog is ready.
            while (!CatalogStore.Instance.Initialized)
            {
                yield return null;
            }

            if (SceneManager.GetActiveScene().name == "Bootstrapscene")
            {
                // A first child that fails the validity check goes to avatar editing first;
                // otherwise the catalog opens.
                if (UserManagerStore.Instance.IsFirstChildInvalid())
                {
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_VIEW_AVATARFIRSTEDIT, null));
                }
                else
                {
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));
                }
            }

        }

        IEnumerator SetupAssetBundles()
		{
			AssetBundleManager.ActiveVariants = new string[]{"hd", "sd"};

			// This is simply to get the manifest file, Initialize() would usually be called within any script that needs to load an asset from this asset bundle.
			string sourceAssetBundleURL = Application.streamingAssetsPath + "/asset_bundles/";
			AssetBundleManager.SetSourceAssetBundleURL(sourceAssetBundleURL);

			AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();
			// Initialize may return null; then an error is logged and no manifest is loaded, while
			// Start still goes on to wait for the catalog.
			if (request != null)
				yield return StartCoroutine(request);
			else
				this.LogError("ERROR!");
        }
    }
    
} // namespace PeldaNor

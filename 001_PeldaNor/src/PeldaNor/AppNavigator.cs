/*
 * Switches the app between scenes in response to events from AppNavigationStore. Refresh turns
 * each event into a coroutine that opens a content scene, the hub's entry scene or a service
 * scene. A single flag stops a second transition from starting while one is running. Each
 * transition can show the overlay and pass through the transition scene. It then sets the screen
 * orientation, loads the scene from an asset bundle or from the build, and dispatches
 * MKFinishedOpeningScene. Switching to different content first unloads the held bundle and clears
 * caches. Separate helpers build slash-separated breadcrumb paths from a list of views.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using FluxUnity;
using System;
using System.IO;
using PeldaNor.Cache;
using UnityEngine.Events;

namespace PeldaNor {

	/// <summary>
	/// Scene work runs as coroutines on this component, so the single surviving instance must stay
	/// alive across every LoadScene call it makes.
	/// </summary>
	public class AppNavigator : MonoBehaviour, IFluxStoreObserver
	{

		#region Singleton methods

        /// <summary>
        /// Public static backing Instance; any later copy that finds it set in Start destroys its
        /// own GameObject.
        /// </summary>
        public static AppNavigator _Instance = null;
        public static AppNavigator Instance
		{
			get { return _Instance; }
		}

        /// <summary>
        /// True until the first content scene opens, so that first open goes straight to loading
        /// without the overlay or the transition scene.
        /// </summary>
        private bool _FirstLoad = true;
		private void Start ()
		{
            // The check runs in Start rather than Awake, so duplicates coexist until their Start
            // runs; the duplicate never registers with the store.
            if(AppNavigator.Instance != null)
            {
				Destroy(gameObject);
                return;
            }

            // Without this, LoadScene would destroy the navigator and stop its running coroutines
            // partway through a transition.
            DontDestroyOnLoad(gameObject);

            _Instance = this;

            // Kept so MKOpenContentScene events can reuse the store's ActiveContent.
            this._Store = AppNavigationStore.Instance;
			this._Store.RegisterObserver (this);
		}
            
    	private void OnDestroy ()
		{
			// Only the registered instance clears the static, so destroying a duplicate leaves it
			// intact.
			if(Instance == this)
			{
                _Instance = null;
			}
		}

		#endregion

        private AppNavigationStore _Store;
        /// <summary>
        /// Set for the whole of OpenContentScene or OpenServiceScene; Refresh and every coroutine
        /// return early while it is true, so events arriving mid-transition are dropped, not
        /// queued.
        /// </summary>
        private bool _PerfomingSceneTransition = false;
        /// <summary>
        /// Compared by reference with the next content to decide whether memory must be cleared.
        /// </summary>
        private ContentInfo _LoadedContent;
        /// <summary>
        /// The one asset bundle held loaded; it is released only by ClearMemory.
        /// </summary>
        private AssetBundle _CurrentBundle;

        #region Main methods

        /// <summary>
        /// MK_OPEN_CONTENT brings its own ContentInfo, while MKOpenContentScene opens a new scene
        /// of the store's active content; events of any other type are ignored.
        /// </summary>
        public void Refresh (IFluxEvent refreshEvent)
		{
            if(_PerfomingSceneTransition)
            {
                // Reject navigation changes, while moving between stages
                return;
            }

            if (refreshEvent is MK_OPEN_CONTENT) {
				var data = (MK_OPEN_CONTENT)refreshEvent;
				StartCoroutine (OpenContentScene (data.Content, data.SceneName, data.OnFinish, data.HideTransisitionAnimation));
			} else if (refreshEvent is MKOpenContentScene) {
                var data = (MKOpenContentScene)refreshEvent;
                StartCoroutine(OpenContentScene(this._Store.ActiveContent, data.SceneName, data.OnFinish, data.HideTransisitionAnimation));
            } else if (refreshEvent is MK_HUB_OPEN_EVT) {
				StartCoroutine (OpenMainHub ());
            } else if (refreshEvent is MK_OPEN_APP_SERVICE) {
                StartCoroutine (OpenServiceScene (((MK_OPEN_APP_SERVICE)refreshEvent).Service));
            }
		}

        IEnumerator OpenMainHub()
        {
            if(_PerfomingSceneTransition)
            {
                yield break;
            }
           
			// The hub opens at its entry scene with the overlay shown and no onFinish callback.
			var cInfo = ContentManager.Instance.ContentHubContentInfo;
			yield return OpenContentScene (cInfo, cInfo.EntrySceneName);
        }

        /// <summary>
        /// If sceneName is already active nothing is loaded, but MKFinishedOpeningScene and
        /// onFinish still fire. Otherwise the order is overlay, transition scene, memory clear,
        /// orientation, scene load, then hiding the overlay.
        /// </summary>
        IEnumerator OpenContentScene(ContentInfo cInfo, string sceneName, UnityAction onFinish = null, bool hideTransisitionAnimation = false)
        {
            if (_PerfomingSceneTransition)
            {
                yield break;
            }

            _PerfomingSceneTransition = true;

            if (SceneManager.GetActiveScene().name != sceneName)
            {

                var sPath = "";
                // Shipped content reads its bundle from the static path and downloaded content
                // from the save path.
                if (cInfo.InStreamingAssets)
                {
                    sPath = ContentManager.Instance.ContentStaticPath;
                }
                else
                {
                    sPath = ContentManager.Instance.ContentSavePath;
                }

                if (!_FirstLoad)
                {
                    // if content changed, refresh memory
                    if (!hideTransisitionAnimation)
                    {
                        MKSceneTransitionHandler.Instance.Show();
                        yield return new WaitForSeconds(MKSceneTransitionHandler.Instance.WaitTime);
                    }

                    // LoadScene takes effect on the next frame, and the half-second wait lets the
                    // old scene go before ClearMemory runs. Assets the old scene used can then
                    // count as unused for Resources.UnloadUnusedAssets.
                    SceneManager.LoadScene(MKConstants.TransitionScene);
                    yield return new WaitForSeconds(0.5f);
                }
                else
                {
                    _FirstLoad = false;
                }

                // Memory is cleared only when a previous content exists and differs by reference.
                // Opening another scene of the same content keeps the held bundle, which
                // LoadSceneFromBundle then reuses.
                if (cInfo != _LoadedContent && _LoadedContent != null)
                {
                    ClearMemory(_LoadedContent.BundleName);
                }

                _LoadedContent = cInfo;
                SetScreenOrientation(cInfo.ScreenOrientation);

                yield return new WaitForSeconds(0.5f);

                // Content with no bundle name loads a scene from the build by name.
                if (!string.IsNullOrEmpty(cInfo.BundleName))
                {
                    yield return StartCoroutine(LoadSceneFromBundle(cInfo.BundleName, sceneName, sPath));
                }
                else
                {
                    yield return SceneManager.LoadSceneAsync(sceneName);
                }

                // With LoadingPersistsOnStart set, the overlay stays up after the scene has
                // loaded.
                if (MKSceneTransitionHandler.Instance.IsShowing && !cInfo.LoadingPersistsOnStart)
                {
                    MKSceneTransitionHandler.Instance.Hide();
                }
            }
            
            // Reached also when the scene was already active, so listeners are told of a finished
            // open even when nothing was loaded.
            _PerfomingSceneTransition = false;
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKFinishedOpeningScene());
            onFinish?.Invoke();
        }

        /// <summary>
        /// Unlike content scenes, a service always gets the overlay and the transition scene. It
        /// has no first-load shortcut and does not touch _LoadedContent or clear memory.
        /// </summary>
        IEnumerator OpenServiceScene(AppServiceInfo sInfo)
        {
            if (_PerfomingSceneTransition)
            {
                yield break;
            }

            _PerfomingSceneTransition = true;

            if (SceneManager.GetActiveScene().name != sInfo.SceneName)
            {
                ContentManager.Instance.SetStaticAssetPath();
                MKSceneTransitionHandler.Instance.Show();
                yield return new WaitForSeconds(MKSceneTransitionHandler.Instance.WaitTime);
                SceneManager.LoadScene(MKConstants.TransitionScene);
                yield return new WaitForSeconds(0.5f);

                SetScreenOrientation(sInfo.ScreenOrientation);
                yield return new WaitForSeconds(0.5f);

                if (!string.IsNullOrEmpty(sInfo.BundleName))
                {
                    // Service bundles are always read from the static path.
                    yield return StartCoroutine(LoadSceneFromBundle(sInfo.BundleName, sInfo.SceneName, ContentManager.Instance.ContentStaticPath));
                }
                else
                {
                    yield return SceneManager.LoadSceneAsync(sInfo.SceneName);
                }

                if (MKSceneTransitionHandler.Instance.IsShowing)
                {
                    MKSceneTransitionHandler.Instance.Hide();
                }
            }
            
            _PerfomingSceneTransition = false;
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKFinishedOpeningScene());
            // Sent after the common finished event, so listeners can tell a service open from a
            // content open.
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKServiceOpenened());
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Unload(true) also destroys objects already loaded from the bundle. The cache clear,
        /// Resources.UnloadUnusedAssets and GC.Collect then free what remains of the old content.
        /// </summary>
        private void ClearMemory(string bundleName)
        {
            if (_CurrentBundle != null)
            {
                _CurrentBundle.Unload(true);
                _CurrentBundle = null;
            }

            //Clear out all remains
            CacheManager.Instance.ClearMemCache();
            Resources.UnloadUnusedAssets();
            GC.Collect();
            Debug.LogError("Memory cleared");
        }

        /// <summary>
        /// Loads a bundle file only when none is held. If one is already held, the scene is loaded
        /// with that bundle in place, whatever bundleName is passed. If the file fails to load, the
        /// scene is not loaded, and the caller carries on anyway. MKFinishedOpeningScene is
        /// dispatched by the caller.
        /// </summary>
        IEnumerator LoadSceneFromBundle(string bundleName, string sceneName, string bundlePath)
        {
            if (_CurrentBundle == null)
            {
                // Path.Combine adds a separator when needed; for example "Bundles" and "hub" give
                // "Bundles/hub" on Unix.
                string resourcePath = Path.Combine(bundlePath, bundleName);
                Debug.LogError("Trying to load scene '" + sceneName + "' from: " + resourcePath);
                AssetBundleCreateRequest bRequest = AssetBundle.LoadFromFileAsync(resourcePath);
                yield return bRequest;
                if (bRequest.assetBundle == null)
                {
                    Debug.LogError("Failed to load asset bundle: " + bundleName + " at " + resourcePath);
                    yield break;
                }
                _CurrentBundle = bRequest.assetBundle;
            }
            // Once the bundle is loaded, its scenes become loadable by name like built-in ones.
            yield return SceneManager.LoadSceneAsync(sceneName);
        }

        /// <summary>
        /// Both landscape sides are enabled for landscape orientations, and both portrait sides for
        /// any other orientation except AutoRotation, which throws. The autorotate flags are set
        /// before Screen.orientation is assigned.
        /// </summary>
        static void SetScreenOrientation(ScreenOrientation orientation)
        {
            if (orientation == ScreenOrientation.AutoRotation)
            {
                throw new Exception("Scene Orientation: Tried to set the scene orientation to auto rotation.");
            }
            else if (orientation == ScreenOrientation.LandscapeLeft
            || orientation == ScreenOrientation.LandscapeRight
            || orientation == ScreenOrientation.LandscapeLeft)
            {
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
                Screen.autorotateToPortrait = false;
                Screen.autorotateToPortraitUpsideDown = false;
            }
            else
            {
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToLandscapeRight = false;
                Screen.autorotateToPortrait = true;
                Screen.autorotateToPortraitUpsideDown = true;
            }

            Screen.orientation = orientation;
        }

        #endregion

        #region Breadcrumb helper methods

        /// <summary>
        /// A non-empty ViewNameExtra adds a second path segment after ViewName.
        /// </summary>
        private class BreadcrumbItem
        {
            public string ViewName;
            public string ViewNameExtra;
            public bool IsService;
        }

        /// <summary>
        /// Created on the first ManageBreadcrumb call.
        /// </summary>
        private List<BreadcrumbItem> _Breadcrumb;

        /// <summary>
        /// Updates the values of the Breadcrumb.
        /// </summary>
        /// <returns>The breadcrumb.</returns>
        /// <param name="viewName">View name.</param>
        string ManageBreadcrumb(bool isService, string viewName, string viewNameExtra=null)
        {
            // Example with [Home]: (false, "Map", "Oslo") appends and returns "/Home/Map/Oslo".
            // Repeating "Map" adds nothing, and a service as the last item is removed without
            // adding the new view.
            if(_Breadcrumb == null)
            {
                _Breadcrumb = new List<BreadcrumbItem>();
            }

            string breadcrumb = "";

            if(_Breadcrumb.Count > 0)
            {
                BreadcrumbItem lastItem = _Breadcrumb[_Breadcrumb.Count-1];

                if(lastItem.IsService)
                {
                    // remove last service element
                    _Breadcrumb.RemoveAt(_Breadcrumb.Count-1);
                }
                else if(!lastItem.ViewName.Equals(viewName))
                {
                    _Breadcrumb.Add(new BreadcrumbItem{ViewName=viewName, ViewNameExtra=viewNameExtra});
                }
            }
            else
            {
                _Breadcrumb.Add(new BreadcrumbItem{ViewName=viewName, ViewNameExtra=viewNameExtra});
            }


            foreach (var item in _Breadcrumb)
            {
                breadcrumb += "/" + item.ViewName;

                if(!string.IsNullOrEmpty(item.ViewNameExtra))
                {
                    breadcrumb += "/" + item.ViewNameExtra;
                }
            }

            return breadcrumb;
        }

        /// <summary>
        /// Cuts the list back to its first entry, or seeds an empty list with the hub's
        /// DefaultScreenName, and returns that single path, e.g. "/Home". It expects _Breadcrumb to
        /// have been created by ManageBreadcrumb.
        /// </summary>
        string ResetBreadcrumb()
        {
            BreadcrumbItem opening;
            if(_Breadcrumb.Count > 0)
            {
                opening = _Breadcrumb[0];
                _Breadcrumb.Clear();
            }
            else
            {
                opening = new BreadcrumbItem{ViewName=ContentManager.Instance.ContentHubContentInfo.DefaultScreenName};
            }

            _Breadcrumb.Add(opening);

            string breadcrumb = "";
            breadcrumb += "/" + opening.ViewName;

            if(!string.IsNullOrEmpty(opening.ViewNameExtra))
            {
                breadcrumb += "/" + opening.ViewNameExtra;
            }

            return breadcrumb;
        }

        #endregion
    }
}

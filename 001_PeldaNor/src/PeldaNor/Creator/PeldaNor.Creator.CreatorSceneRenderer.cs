/*
 * Starts the creator scene and reacts to changes of creator state. Start waits for asset bundle
 * setup and then dispatches CREATOR_LOAD_DRAWING with InitialDrawingIndex. State-change events
 * hide the listed animators at once when entering MODEL_VIEW and show them again after 3.3 seconds
 * otherwise. Escape in MODEL_VIEW returns to the catalogue.
 */
using Flux;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;

namespace PeldaNor.Creator {

	public class CreatorSceneRenderer : FluxBaseMonoBehaviourRenderer {

		public int InitialDrawingIndex;

		public GameObject Root;

		public List<Animator> AnimatorList;

		public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

		// Use this for initialization
		private IEnumerator Start () {

			// Drawings are loaded from asset bundles, so the manifest must be ready before the
			// load action is dispatched.
			yield return StartCoroutine(SetupAssetBundles());
			var freeDrawings = FluxBaseMonoBehaviourStore<CreatorStore> .Instance.Gallery.Drawings.Filter(drawing => drawing.StarsCost == 0).ToList();
			FluxDispatcher.Instance.Dispatch (new FluxAction (FluxActionType.CREATOR_LOAD_DRAWING, InitialDrawingIndex));
		}

		void Update() {
			if (Input.GetKeyDown (KeyCode.Escape) && FluxBaseMonoBehaviourStore<CreatorStore> .Instance.CreatorState == CreatorState.MODEL_VIEW) {
				Close ();
			}
		}

        public override void Refresh(Flux.IFluxEvent fEvent) {
			if (fEvent is CreatorStateChangelEvent) {
				if (FluxBaseMonoBehaviourStore<CreatorStore> .Instance.CreatorState == CreatorState.MODEL_VIEW) {
					// Each event starts a new coroutine and earlier ones are not stopped, so a
					// delayed show still runs if MODEL_VIEW is entered again within 3.3 s.
					StartCoroutine (ToggleAnimators (true, 0f));
				} else {
					StartCoroutine (ToggleAnimators (false, 3.3f));
				}
			}
		}
			
		private IEnumerator ToggleAnimators(bool value, float delay) {
			yield return new WaitForSeconds(delay);
            foreach (var animator in AnimatorList) {
				animator.SetBool ("Hidden", value);
			}
		}
			
		private IEnumerator SetupAssetBundles() {
			// Se utilizan las AsetBundles instaladas en el APK
			string sourceAssetBundleURL = Application.streamingAssetsPath + "/asset_bundles/";
			AssetBundles.AssetBundleManager.SetSourceAssetBundleURL(sourceAssetBundleURL);
			AssetBundles.AssetBundleLoadManifestOperation request = AssetBundles.AssetBundleManager.Initialize();
			// A null request is logged, and Start then goes on to dispatch the load without
			// waiting.
			if (request != null) {
				yield return StartCoroutine(request);
			} else {
				this.LogError("ERROR!");
			}
		}

		public void Close() {
			FluxDispatcher.Instance.Dispatch (new FluxAction (FluxActionType.OPEN_CATALOG, null));
			
		}
	}
}

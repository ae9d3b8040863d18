/*
 * Shows the screenshot options menu only while the creator is in SCREENSHOT_OPTIONS_VIEW. Start
 * and every state-change event set the root's visibility from the store. The save menu animation
 * is triggered on each entry into that state. Escape or Close dispatches CREATOR_OPEN_DRAWING.
 */
using Flux;
using UnityEngine;
using AssetBundles;

namespace PeldaNor.Creator {
	public class CreatorSettingsOptionsRenderer : FluxBaseMonoBehaviourRenderer {

		public Animator SaveMenuAnimator;

		public GameObject Root;

		public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }
      
		// Use this for initialization
		void Start () {
			Root.SetActive (FluxBaseMonoBehaviourStore<CreatorStore> .Instance.CreatorState == CreatorState.SCREENSHOT_OPTIONS_VIEW);
		}

		void Update() {
			// Escape works only in SCREENSHOT_OPTIONS_VIEW, the state in which this menu's root is active.
			if (Input.GetKeyDown (KeyCode.Escape) && FluxBaseMonoBehaviourStore<CreatorStore> .Instance.CreatorState == CreatorState.SCREENSHOT_OPTIONS_VIEW) {
				Close ();
			}
		}

        public override void Refresh(Flux.IFluxEvent fEvent) {
			if (fEvent is CreatorStateChangelEvent) {
				Root.SetActive (FluxBaseMonoBehaviourStore<CreatorStore> .Instance.CreatorState == CreatorState.SCREENSHOT_OPTIONS_VIEW);
                if (FluxBaseMonoBehaviourStore<CreatorStore>.Instance.CreatorState == CreatorState.SCREENSHOT_OPTIONS_VIEW) {
                    // The trigger is set on every state-change event that arrives while the
                    // creator is in this view.
                    SaveMenuAnimator.SetTrigger("Open-Close");
                }
			}
		}

		public void Close() {
			// Leaving the menu goes back to drawing rather than to any earlier state.
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.CREATOR_OPEN_DRAWING, null));
		}
	}
}

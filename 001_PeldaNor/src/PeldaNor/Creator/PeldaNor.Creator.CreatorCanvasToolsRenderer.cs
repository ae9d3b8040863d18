/*
 * Hides the top, middle and bottom tool panels while the user draws and shows them again when
 * drawing ends, by setting the "Hidden" bool on each panel's animator.
 */
using Flux;
using UnityEngine;
using PeldaNor.Creator;
using PeldaNor;

namespace PeldaNor.Creator {
	public class CreatorCanvasToolsRenderer : FluxBaseMonoBehaviourRenderer {

		public Animator TopAnimator;
		public Animator MiddleAnimator;
		public Animator BottomAnimator;

		public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

		public override void Refresh(IFluxEvent transition) {
			// Other events leave the panels in their current state.
			if (transition is DrawingStarted) {
				HideTools ();
			} else if (transition is DrawingEnded) {
				ShowTools ();
			}
		}

		private void HideTools() {
			TopAnimator.SetBool ("Hidden", true);
			MiddleAnimator.SetBool ("Hidden", true);
			BottomAnimator.SetBool ("Hidden", true);
		}

		private void ShowTools() {
			TopAnimator.SetBool ("Hidden", false);
			MiddleAnimator.SetBool ("Hidden", false);
			BottomAnimator.SetBool ("Hidden", false);
		}
    }
}

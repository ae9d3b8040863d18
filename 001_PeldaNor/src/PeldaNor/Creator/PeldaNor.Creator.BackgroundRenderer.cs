/*
 * Slides the background when a drawing loads. The animator trigger is chosen from the navigation
 * direction carried by the DrawingLoaded event.
 */
using Flux;
using UnityEngine;

namespace PeldaNor.Creator {

	public class BackgroundRenderer : FluxBaseMonoBehaviourRenderer {

		public Animator Animator;

		public string moveRightParameter;

		public string moveLeftParameter;

		public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

        public override void Refresh(IFluxEvent transition) {
			// Events other than DrawingLoaded leave the background as it is.
			if (transition is DrawingLoaded) {
				RefreshDrawingNavigation (((DrawingLoaded)transition).Navigation);
			}
		}
			
		private void RefreshDrawingNavigation(DrawingLoaded.NavigationType navigation) {
			// Backward sets the move-right trigger and Forward sets the move-left trigger; any
			// other navigation value sets no trigger.
			if (navigation == DrawingLoaded.NavigationType.Backward) {
				Animator.SetTrigger (moveRightParameter);
			} else if (navigation == DrawingLoaded.NavigationType.Forward) {
				Animator.SetTrigger (moveLeftParameter);
			}
		}
	}
}

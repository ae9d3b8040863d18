/*
 * Creator event payloads: the index and direction of a drawing that has just loaded, and a
 * navigation state's values before and after a change.
 */
using PeldaNor;
using Flux;

namespace PeldaNor.Creator
{
	public struct DrawingLoaded : IFluxEvent {

		public int LoadedDrawingIndex;
		public NavigationType Navigation;

		public enum NavigationType {
			None,
			Forward,
			Backward
		}
	}

	public struct NavigationStateChanged : IFluxEvent {

		public CreatorStore.NavigationState previousState;
		public CreatorStore.NavigationState currentState;
	}
}

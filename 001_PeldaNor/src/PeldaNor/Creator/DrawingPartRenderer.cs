/*
 * Each part sprite sends a fill action with its part index and the store's current color when
 * clicked, and recolors itself from the store on every refresh. Parts only take the store's color
 * when their DrawingIndex matches the current drawing and that drawing is not a user free drawing.
 */
using UnityEngine;
using Flux;
using UnityEngine.EventSystems;

namespace PeldaNor.Creator {
	public class DrawingPartRenderer : FluxBaseMonoBehaviourRenderer, IPointerClickHandler {

		public int DrawingIndex;
		public int DrawingPartIndex;

		public override  StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

		SpriteRenderer SpriteRenderer ;



		void Awake () {
			SpriteRenderer = GetComponent<SpriteRenderer> ();
		}

		public void OnPointerClick(PointerEventData eventData ) {
			FluxDispatcher.Instance.Dispatch(new FluxAction(
				FluxActionType.CREATOR_FILL_WITH_COLOR,				
				new FillPartWithColorPayload{DrawingPartIndex = DrawingPartIndex, Color = CreatorStore.Instance.CurrentColor}
			));
		}




		public override void Refresh(IFluxEvent transition) {
			RefreshColor ();
		}


		private void RefreshColor() {
			var storeInstance = CreatorStore.Instance;

			// Parts of other drawings keep their existing color, because part colors are looked up
			// by part index alone.
			if (DrawingIndex == storeInstance.CurrentDrawingIndex && !storeInstance.CurrentDrawing.IsUserFreeDrawing) {
				SpriteRenderer.color = CreatorStore.Instance.GetPartColor (DrawingPartIndex);
			} 
		}
	}
}

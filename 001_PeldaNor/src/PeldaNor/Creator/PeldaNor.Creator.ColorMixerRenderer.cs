/*
 * Shows the two colours of the mixer and asks the store to mix them when tapped. Each store event
 * repaints both halves from ColorMixerLeftColor and ColorMixerRightColor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Flux;

namespace PeldaNor.Creator {
	public class ColorMixerRenderer : FluxBaseMonoBehaviourRenderer, IPointerClickHandler {
		public Image LeftPart;

		public Image RightPart;

		public override StoreType StoreType { get { return StoreType.CREATOR_STORE; } }

		/// <summary>
		/// Any event repaints, so the halves always match the store after a refresh.
		/// </summary>
		public override void Refresh(IFluxEvent transition) {
			LeftPart.color = FluxBaseMonoBehaviourStore<CreatorStore> .Instance.ColorMixerLeftColor;
			RightPart.color = FluxBaseMonoBehaviourStore<CreatorStore> .Instance.ColorMixerRightColor;
		}

		public void OnPointerClick(PointerEventData eventData) {
			// No payload is sent; the creator store handles the mix and its result.
			FluxDispatcher.Instance.Dispatch (new FluxAction (FluxActionType.CREATOR_MIX_COLORS, null));
		}
	}
}

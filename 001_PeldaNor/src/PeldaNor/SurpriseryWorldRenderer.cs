/*
 * Builds the surprise world from the SurpriseryStore. At Start it registers as an observer, spawns
 * one island per family at the matching IslandPositions entry, and fills the unlock progress bar.
 * If the store is in VIEW_UNLOCKED state at that point, a coroutine focuses the camera on the
 * store's SupItem and opens it one second later. Later store events arrive at Refresh, which only
 * opens the item view in VIEW_ITEM state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FluxUnity;
using SurpriseryColletionState = Flux.SurpriseryColletionState;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PeldaNor {

	public class SurpriseryWorldRenderer : FluxBaseRenderer {
		public List<SurpriseryWorldIslandRenderer> IslandRenderers { get; private set; }

		public SurpriseryWorldIslandRenderer SurpriseryWorldBaseIslandRenderer;
		public SupProgressBar SurpriseProgressRenderer;
		public SurpriseItemView SurpriseItemView;
		public SurpriseryWorldCamera SurpriseryWorldCamera;

		public Transform[] IslandPositions;
		bool _Unregistered = false;
		void Start() {
			FluxBaseStore<SurpriseryStore>.Instance.RegisterObserver( this );
			// The list must exist before RenderSurprisery clears and fills it.
			IslandRenderers = new List<SurpriseryWorldIslandRenderer>();

			SurpriseInfo surprisery    = FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo;
			Child      surpriseOwner = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild;
			RenderSurprisery( surprisery, surpriseOwner );
		}

		void OnDestroy() {
			if ( !_Unregistered ) {
				FluxBaseStore<SurpriseryStore>.Instance.UnregisterObserver( this );
			}
			_Unregistered = true;
		}

		public override void Refresh(IFluxEvent transition) {
			if (FluxBaseStore<SurpriseryStore>.Instance.CollectionState == SurpriseryColletionState.VIEW_ITEM) {
				this.SurpriseItemView.gameObject.SetActive(true);
				this.SurpriseItemView.Open(FluxBaseStore<SurpriseryStore>.Instance.CurrentItem);
			}
		}

		private void RenderSurprisery(SurpriseInfo surprisery, Child surpriseOwner) {
			RenderSurpriseProgressBar(surprisery);

			IslandRenderers.Clear();
			int index = 0;
			foreach ( SurpriseFamily family in surprisery.families ) {
				var instance = Object.Instantiate(this.SurpriseryWorldBaseIslandRenderer.gameObject).GetComponent<SurpriseryWorldIslandRenderer>();
				// Family i goes to IslandPositions[i], so the array needs at least one entry per
				// family or this indexing throws.
				instance.transform.position = this.IslandPositions[index].position;
				instance.RenderSurpriseryFamily( family, surpriseOwner, SurpriseryWorldCamera);
				instance.Show();
				index++;
				IslandRenderers.Add(instance);
			}

			if (FluxBaseStore<SurpriseryStore>.Instance.CollectionState == SurpriseryColletionState.VIEW_UNLOCKED) {
				StartCoroutine(this.OpenSurpriseView(FluxBaseStore<SurpriseryStore>.Instance.SupItem));
			}
		}

		System.Collections.IEnumerator OpenSurpriseView(PeldaNor.SurpriseItem surprise) {
			SurpriseryWorldIslandItemRenderer surpriseRenderer = null;
			foreach (var island in IslandRenderers) {
				// Every miss writes null through out, so after the loop surpriseRenderer is
				// non-null only when some island matched.
				if (island.ContainsRendererForSurprise(surprise, out surpriseRenderer)) {
					break;
				}
			}
			if (surpriseRenderer == null) {
				yield break;
			}

			this.SurpriseryWorldCamera.FocusOnSurpriseItemRenderer(surpriseRenderer, applyDelay: false);

			// Opens the item one second after asking the camera to focus without its delay.
			yield return new WaitForSeconds(1f);

			surpriseRenderer.Open();
		}

		private void RenderSurpriseProgressBar(SurpriseInfo surprisery ) {
			// AllItemList holds key-value pairs. If 3 of 10 values are unlocked, this counts 3 and
			// the call below becomes SetProgress(10, 3).
			int unlockedCount = surprisery.AllItemList.Count( pair => pair.Value.unlocked );

			SurpriseProgressRenderer.SetProgress( surprisery.AllItemList.Count,  unlockedCount );
		}
	}
}

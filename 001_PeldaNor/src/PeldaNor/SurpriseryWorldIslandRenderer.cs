/*
 * Draws one island of the surprise world. RenderSurpriseryFamily fills the island's collected
 * child item renderers with a family's items, hides the leftover slots, loads the family logo and
 * tints the flag pole with the family color. ProcessChildItemRenderers, exposed through
 * ShowInInspector, gathers and shuffles the child renderers into a serialized array, so each
 * item's slot is fixed outside play. SurpriseryWorldRaycaster turns a screen pointer into an
 * EventSystem hit by testing islands, then their in-use item renderers, against circle raycast
 * targets.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace PeldaNor {
	public class SurpriseryWorldIslandRenderer : MonoBehaviour, IDragHandler {
		public SurpriseFamily CurrentFamily { get; private set; }
		/// <summary>
		/// Fetched with GetComponent on first access and cached after that.
		/// </summary>
		public CircleRaycastTarget2D RaycastTarget {
			get {
				if (_raycastTarget == null) {
					_raycastTarget = GetComponent<CircleRaycastTarget2D>();
				}

				return _raycastTarget;
			}
		}
		/// <summary>
		/// Renderers in use for the current family, in slot order. The list is created in Awake, so
		/// it is null before Awake runs.
		/// </summary>
		public List<SurpriseryWorldIslandItemRenderer> SurpriseRenderers { get; private set; }

		public Animator IslandAnimator;
		public SpriteRenderer[] FlagPolePartsRenderers;
		public SpriteRenderer SurpriseFamilyLogoRenderer;
		/// <summary>
		/// Child item renderers in the shuffled order set by ProcessChildItemRenderers;
		/// RenderSurpriseryFamily fills them from index 0 and hides the rest.
		/// </summary>
		[SerializeField]
		private SurpriseryWorldIslandItemRenderer[] _childSurpriseItemRenderersIncludingInactive;

		private CircleRaycastTarget2D _raycastTarget;

		private void Awake() {
			SurpriseRenderers = new List<SurpriseryWorldIslandItemRenderer>();
		}

		public void Show() {
			// Clears the animator's Hidden bool, and the animator controller decides what follows.
			IslandAnimator.SetBool("Hidden", false);
		}

		public bool ContainsRendererForSurprise(SurpriseItem surprise, out SurpriseryWorldIslandItemRenderer result) {
			// Stops at the first slot whose Surprise is null. Filled slots come first because
			// RenderSurpriseryFamily fills from index 0.
			for (int i = 0; i < _childSurpriseItemRenderersIncludingInactive.Length; i++) {
				if (_childSurpriseItemRenderersIncludingInactive[i].Surprise == null) {
					break;
				}
				// Matches by id, so a different SurpriseItem instance with the same id still
				// counts as found.
				if (_childSurpriseItemRenderersIncludingInactive[i].Surprise.id == surprise.id) {
					result = _childSurpriseItemRenderersIncludingInactive[i];
					return true;
				}
			}
			result = null;
			return false;
		}

		public void RenderSurpriseryFamily(SurpriseFamily family, Child surpriseOwner, SurpriseryWorldCamera SurpriseryWorldCamera) {
			this.CurrentFamily = family;
			SurpriseRenderers.Clear();

			// Only as many items as there are slots are drawn. With 5 slots, a 7-item family shows
			// its first 5 items, while a 3-item family fills slots 0 to 2 and leaves slots 3 and 4
			// for hiding.
			var minCount = Mathf.Min(family.ItemList.Count, this._childSurpriseItemRenderersIncludingInactive.Length);
			int i = 0;
			for (i = 0; i < minCount; i++) {
				SurpriseRenderers.Add(this._childSurpriseItemRenderersIncludingInactive[i]);
				this._childSurpriseItemRenderersIncludingInactive[i].Render(family.ItemList[i], surpriseOwner);
				this._childSurpriseItemRenderersIncludingInactive[i].SurpriseryWorldCamera = SurpriseryWorldCamera;
			}
			// i carries over from the loop above, so this hides exactly the slots left unfilled.
			for (; i < this._childSurpriseItemRenderersIncludingInactive.Length; i++) {
				this._childSurpriseItemRenderersIncludingInactive[i].Hide();
			}

			// The old logo is cleared before LoadSprite is asked for the family logo; the empty
			// callback means nothing runs after the load.
			SurpriseFamilyLogoRenderer.sprite = null;
			ImageHelper.LoadSprite(this.SurpriseFamilyLogoRenderer, family.logo, () => { });

			var color = family.GetColor();
			for (i = 0; i < FlagPolePartsRenderers.Length; i++) {
				FlagPolePartsRenderers[i].color = color;
			}
		}

		[ShowInInspector]
		private void ProcessChildItemRenderers() {
			_childSurpriseItemRenderersIncludingInactive = GetComponentsInChildren<SurpriseryWorldIslandItemRenderer>();
			RandomizeItemRenderers(_childSurpriseItemRenderersIncludingInactive);
		}

		/// <summary>
		/// Fisher–Yates shuffle. Each slot i swaps with a random index from i to the end, since
		/// Random.Range excludes the int maximum. With 3 renderers, i=0 picks from 0 to 2, i=1 from
		/// 1 to 2, and i=2 only from itself.
		/// </summary>
		private static void RandomizeItemRenderers(SurpriseryWorldIslandItemRenderer[] itemRenderers) {
			for (int i = 0; i < itemRenderers.Length; i++) {
				var temp = itemRenderers[i];
				var randomIndex = Random.Range(i, itemRenderers.Length);
				itemRenderers[i] = itemRenderers[randomIndex];
				itemRenderers[randomIndex] = temp;
			}
		}

		/// <summary>
		/// The empty handler still makes the object a drag target through IDragHandler, but it does
		/// nothing with the drag events.
		/// </summary>
		public void OnDrag(PointerEventData eventData) {
			
		}
	}

	public class SurpriseryWorldRaycaster : BaseRaycaster {
		public SurpriseryWorldRenderer SurpriseryWorldRenderer;
		/// <summary>
		/// Only the first island whose circle the ray crosses is considered. The method returns
		/// after that island whether or not one of its items was hit, so each call adds at most one
		/// result.
		/// </summary>
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
			Ray ray = eventCamera.ScreenPointToRay(eventData.position);

			// The ray origin becomes the reported world position, not the point where the ray
			// meets the circle.
			var pos = ray.origin;

			var islands = this.SurpriseryWorldRenderer.IslandRenderers;
			for (int i = 0; i < islands.Count; i++) {
				var island = islands[i];
				if (island.RaycastTarget.IntersectRay(ray, out float distance)) {
					for (int j = 0; j < island.SurpriseRenderers.Count; j++) {
						var itemRenderer = island.SurpriseRenderers[j];
						if (itemRenderer.RaycastTarget.IntersectRay(ray, out float distance2)) {
							// The distance comes from the item's circle test, and the sorting
							// layer and order come from the item's sprite renderer, so the
							// EventSystem can rank this hit against other raycasters.
							RaycastResult result = new RaycastResult {
								gameObject = itemRenderer.gameObject,
								module = this,
								distance = distance2,
								worldPosition = pos,
								worldNormal = -ray.direction,
								screenPosition = eventData.position,
								index = resultAppendList.Count,
								sortingLayer = itemRenderer.SurpriseImageRenderer.sortingLayerID,
								sortingOrder = itemRenderer.SurpriseImageRenderer.sortingOrder
							};

							resultAppendList.Add(result);
							return;
						}
					}

					return;
				}
			}
		}

		/// <summary>
		/// Rays come from Camera.main, the camera Unity finds by the MainCamera tag.
		/// </summary>
		public override Camera eventCamera => Camera.main;
	}
}

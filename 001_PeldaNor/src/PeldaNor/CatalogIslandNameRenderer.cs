/*
 * Shows the title of the island the home camera is focused on, and replays a text-change animation
 * whenever focus moves to a different item. Navigation and catalog events hide the label when the
 * app leaves the catalog or the home section, and force a redraw when it comes back. Update polls
 * NewHomeCameraRenderer.currentlyFocusedItem every frame. Polling pauses while the scroller moves
 * faster than the threshold, so names are not swapped during fast scrolling.
 */
using UnityEngine;
using Flux;
using PeldaNor.Flux;
using UnityEngine.UI;

namespace PeldaNor
{
    public class CatalogIslandNameRenderer : MonoBehaviour, IFluxStoreObserver
	{
		public Text FocusedIslandNameRenderer;
		public Animator TextChangedAnimator;
		public NewHomeCameraRenderer NewHomeCameraRenderer;
		public ScrollRect Scroller;
		/// <summary>
		/// Compared with the ScrollRect velocity magnitude. Above it, focus changes are ignored
		/// until scrolling slows down.
		/// </summary>
		public float ScrollerSpeedNameUpdateThreshold = 200f;

		/// <summary>
		/// Null makes the next Update treat whatever is focused as a new item.
		/// </summary>
		private CatalogItem lastNameFocusedItem;

		private void Start()
		{
			AppNavigationStore.Instance.RegisterObserver (this);
			CatalogStore.Instance.RegisterObserver (this);
		}

		private void OnDestroy()
		{
			AppNavigationStore.Instance.UnregisterObserver (this);
			CatalogStore.Instance.UnregisterObserver (this);
		}


		public void Refresh(IFluxEvent refreshEvent)
		{
			// All other events fall through and are ignored.
			if (refreshEvent is AppNavigationStateChanged || refreshEvent is CatalogSectionChanged)
			{
				if (AppNavigationStore.Instance.CurrentNavigationState != AppNavigationStore.AppNavigationState.Catalog || !CatalogStore.Instance.currentSection.isHomeSection)
				{
					this.TextChangedAnimator.SetTrigger ("Hidden");
				} 
				else 
				{
					this.ForceTextUpdate ();
				}
				return;
			}
		}

		public void ForceTextUpdate()
		{
			// Clearing the cache makes Update see a change, so the current name is redrawn even if
			// focus has not moved. The speed check still applies.
			this.lastNameFocusedItem = null;
			Update ();
		}

		void Update()
		{
			if (!TextChangedAnimator.gameObject.activeSelf)
            {
                return;
            }

			if(this.Scroller.velocity.magnitude > this.ScrollerSpeedNameUpdateThreshold)
			{
				return;
			}


			// The cache is updated before the download check. An item skipped during a download is
			// not shown again until focus changes or ForceTextUpdate runs.
			if (this.lastNameFocusedItem != NewHomeCameraRenderer.currentlyFocusedItem)
			{
				this.lastNameFocusedItem = NewHomeCameraRenderer.currentlyFocusedItem;
				if (this.lastNameFocusedItem == null)
				{
					return;
				}
			}
			else
			{
				return;
			}

			if (CatalogStore.Instance.currentSection.isHomeSection)
			{
				if (!DownloadStore.Instance.IsDownloadInProgress)
				{
					RenderItemName (lastNameFocusedItem);
				}
			}
			else 
			{
				TextChangedAnimator.SetTrigger ("Hidden");
			}

		}

		private void RenderItemName(CatalogItem item)
		{
			string name = item.title;

			// For the surprisery island, the title is replaced by a localized come-back-tomorrow
			// text when no daily surprise is available.
			if (item.isReferenceToSurpriserySection)
			{
				bool dailySurpriseAvailable = SurpriseryStore.Instance.IsDailySurpriseAvailable();
				if (!dailySurpriseAvailable)
				{
					name = Singleton<MKLanguageManager>.Instance.GetTextValue ("daily_surprise_come_back_tomorrow");
				}
			}

			// An empty title hides the label instead of showing blank text.
			if (string.IsNullOrEmpty (name))
			{
				this.TextChangedAnimator.SetTrigger ("Hidden");
				return;
			}

			TextHelper.SetText (FocusedIslandNameRenderer, name, false);

			ShowTextChangedAnimation();
		}

		private void ShowTextChangedAnimation()
		{
			TextChangedAnimator.SetTrigger("Text_change");
		}
    }
}

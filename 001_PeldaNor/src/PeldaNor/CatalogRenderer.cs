/*
 * Fills the catalog scroller with the items of CatalogStore's current section and reacts to store
 * changes. As the scroller's delegate, it reports the item count, a fixed cell size and a cell
 * view whose prefab depends on the item. Its visibility callback makes each newly active cell
 * render its item. On a store refresh, it reloads the scene when the section id has changed and
 * otherwise renders the current section. Static state limits the scroll hint to the first visit of
 * the home section.
 */
using UnityEngine;
using System.Collections;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using System;
using Flux;
using PeldaNor.Flux;

namespace PeldaNor
{
	public class CatalogRenderer : MonoBehaviour, IEnhancedScrollerDelegate, IFluxStoreObserver
	{
		/// <summary>
		/// Static, so it survives the scene reloads that Refresh triggers; it is cleared once the
		/// hint has played.
		/// </summary>
		static bool firstTimeInHomeSection = true;

		public EnhancedScroller scroller;
		public CatalogItemRenderer defaultItemRendererPrefab;
		public CatalogItemRenderer gameSectionItemRendererPrefab;
		public CatalogItemRenderer drawingsSectionItemRendererPrefab;
		public CatalogItemRenderer storiesSectionItemRendererPrefab;
		public CatalogItemRenderer planetSectionItemRendererPrefab;
		public CatalogItemRenderer surpriserySectionItemRendererPrefab;
		public CatalogItemRenderer videoSectionItemRendererPrefab;
		public SettingsButton settingsButton;
		
		public BackgroundRenderer backgroundRenderer;
		public RectTransform alternateScrollerRectTransform;

		private CatalogSection currentSection;

		public GameObject Ball;

		#region EnhancedScroller Handlers

		public int GetNumberOfCells(EnhancedScroller scroller) {
			return currentSection.numberOfItems;
		}

		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
			return CatalogItemRenderer.cellSize;
		}

		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
			
			CatalogItem item = currentSection.ItemAtIndex(dataIndex);
			
			// prefabForCatalogItem chooses the prefab; the item itself is drawn later, in
			// CellViewVisibilityChanged.
			CatalogItemRenderer cellView = scroller.GetCellView(prefabForCatalogItem(item)) as CatalogItemRenderer;
			cellView.name = "Item " + dataIndex;
			
			return cellView;
		}

		#endregion

		void Start() {
			CatalogStore.Instance.RegisterObserver(this);
		}

		void OnDestroy() {
			CatalogStore.Instance.UnregisterObserver(this);
		}

		void Update()
		{
			// Escape quits the application on the home section and goes back one section anywhere
			// else.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (CatalogStore.Instance.currentSection.isHomeSection)
				{
					Application.Quit();
				}
				else
				{
                    FluxAction action = new FluxAction(FluxActionType.RETURN_TO_PREVIOUS_CATALOG_SECTION, null);
                    FluxDispatcher.Instance.Dispatch(action);    
				}
			}
		}

		/// <summary>
		/// On the first refresh currentSection is still null, so wasSectionChanged is false and the
		/// section is rendered here. A later refresh with a different section id reloads the scene
		/// instead of rendering in place.
		/// </summary>
		public void Refresh(IFluxEvent refreshEvent) {

			if (CatalogStore.Instance.catalog == null)
				return;
			
			if (wasSectionChanged()) {
				SceneNavigator.Instance.ReloadCurrentScene();
			}
			else {
				currentSection = CatalogStore.Instance.currentSection;
				RenderSection(currentSection);
				Ball.SetActive(currentSection.isGamesSection);
			}

			
		}
		
		private void RenderSection(CatalogSection section) {

			if (!section.isHomeSection) {
				// Sections other than home take the layout of alternateScrollerRectTransform; the
				// home section keeps the scroller's own layout.
				scroller.GetComponent<RectTransform>().CopyFrom(alternateScrollerRectTransform);
			}
			backgroundRenderer.RenderCatalogSectionBackground(section);
			
			// The callback and delegate are assigned before ReloadData, so the reload reads counts
			// and cells from this renderer.
			scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
			scroller.Delegate = this;
			scroller.ReloadData();

			if (ShouldDisplayCanScrollListHintAnimation()) {
				firstTimeInHomeSection = false;
				StartCoroutine(DisplayCanScrollListHintAnimation());
			}
			
			settingsButton.gameObject.SetActive(ShouldShowSettingsButton());
		}
	
		/**
		 * Animation invites user to scroll in catalog main menu to see all items available
		 */ 
		private bool ShouldDisplayCanScrollListHintAnimation() {
			return currentSection.isHomeSection && firstTimeInHomeSection;
		}

		private bool ShouldShowSettingsButton() {
			return currentSection.isHomeSection;

		}

		private IEnumerator DisplayCanScrollListHintAnimation() {
			
			// Jumps at once to the last item, then after 0.4 seconds tweens back to the first with
			// ease-out, hinting that the list scrolls.
			scroller.JumpToDataIndex(currentSection.numberOfItems-1, 0.5f, 0.0f, true, EnhancedScroller.TweenType.immediate, 0.0f, null);

			yield return new WaitForSeconds(0.4f);
			scroller.JumpToDataIndex(0, 0.5f, 0.5f, true, EnhancedScroller.TweenType.easeOutQuad, 1.0f, null);
		}

		/**
		 * EnhancedScroller Delegate
		*/
		private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView) {			
			CatalogItemRenderer item = cellView as CatalogItemRenderer;			
			if (cellView.active) {				
				item.RenderCatalogItem(currentSection.ItemAtIndex(cellView.dataIndex));
			}
			
		}
		
		private bool wasSectionChanged() {
			return currentSection != null && currentSection.id != CatalogStore.Instance.currentSection.id;
		}
		
		/// <summary>
		/// The checks run in order and the first matching reference flag wins; a null item, or one
		/// with none of these flags, gets the default prefab.
		/// </summary>
		private CatalogItemRenderer prefabForCatalogItem(CatalogItem item) {
			
			if (item == null) {
				return defaultItemRendererPrefab;

			} else if (item.isReferenceToGamesSection) {
				return gameSectionItemRendererPrefab;
			
			} else if (item.isReferenceToDrawingsSection) {
				return drawingsSectionItemRendererPrefab;

			} else if (item.isReferenceToVideosSection) {
				return videoSectionItemRendererPrefab;

			} else if (item.isReferenceToPlanetSection) {
				return planetSectionItemRendererPrefab;

			} else if (item.isReferenceToSurpriserySection) {
				return surpriserySectionItemRendererPrefab;

			} else if (item.isReferenceToStoriesSection) {
				return storiesSectionItemRendererPrefab;

			} else {
				return defaultItemRendererPrefab;
			}
		}

	}
}

/*
 * Drives the collection screen from the surprise store. Start registers it as a store observer and
 * OnDestroy unregisters it. On each Refresh in the NORMAL render state it shows the view and picks
 * the family to display from the store's collection state. It then syncs the tabs, scroller,
 * background tint, camera colour and progress bar to that family. In any other render state it
 * hides everything and flags a reload for the next NORMAL refresh. The Escape key and
 * ProcessBackButton dispatch OPEN_CATALOG, and OpenQRReader checks network, data and camera
 * permission before opening the scanner.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;
using PeldaNor;
using System;
using System.Collections.Generic;

namespace Flux
{
	public class CollectionRenderer : FluxBaseRenderer
	{
		public TabManager TabManager;
		public SurpriseScroller Scroller;
		public SurpriseItemView SurpriseItemView;
		public SupProgressBar ProgressBar;
		public GameObject CollectionView;
		public GameObject MachineButton;
		public UnityEngine.UI.Text Title;
		public GameObject CameraObject;

		private SurpriseryStore m_SurpriseryStore;
		/// <summary>
		/// Guards OnDestroy so the observer is unregistered at most once.
		/// </summary>
		private bool m_Uregistered;
		/// <summary>
		/// Family currently shown; compared with the store's family to decide whether the scroller
		/// and tabs need rebuilding.
		/// </summary>
		private SurpriseFamily m_CurFamily;
		/// <summary>
		/// Item opened in SurpriseItemView; cleared with a deselect and a title fade-in when the
		/// state returns to VIEW_COLLECTION.
		/// </summary>
		private SupSelectedItem m_CurItem;
		/// <summary>
		/// Set while the screen is hidden so the next VIEW_COLLECTION refresh rebuilds even if the
		/// family is unchanged.
		/// </summary>
		private bool m_Reload;
		private DateTime m_LastDailyUpdate;

		public List<GameObject> BackgroundList;
		
		/// <summary>
		/// Unlock count of m_CurFamily when it was last shown; a different count in the store
		/// forces a rebuild.
		/// </summary>
		private int m_CurrentUnlockedItems;
		
		private void Start()
		{
			m_SurpriseryStore = SurpriseryStore.Instance;
			m_SurpriseryStore.RegisterObserver(this);
		}
		
		private void Update(){
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				ProcessBackButton();
			}
		}
		
		private void ToggleBackground(bool toggle){
			if(BackgroundList == null) {
				return;
			}
			for(var i = 0; i < BackgroundList.Count; i++){
				BackgroundList[i].SetActive(toggle);
			}
		}
	
		public override void Refresh(IFluxEvent refreshEvent)
		{
			DebugAGExtensionMethods.Log(this, "CollectionRenderer => OnRefresh()");
			if(m_SurpriseryStore.RenderState == SurpriseryRenderState.NORMAL){
				ToggleBackground(true);
				// A data update only reloads the scroller with the cached family's items and skips
				// all the state handling below.
				if(refreshEvent is SurpriseryDataUpdated){
					Scroller.UpdateData(m_CurFamily.ItemList);
				}else {
					CollectionView.SetActive(true);
					CameraObject.SetActive(true);
					// Without surprise data the screen cannot be built, so an error is shown and
					// dismissing it returns to the catalog; the return skips the state switch and
					// the progress bar.
					if(m_SurpriseryStore.SurpriseInfo != null){
						TabManager.Initialize(m_SurpriseryStore.SurpriseInfo.families);
					}else{
						if(!InternetChecker.Instance.HasInternet){
							MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"), false, delegate(object obj) {
							 FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));
							});
						} else {
							MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"), false, delegate(object obj) {
							 FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));
							});
						}
						return;
					}
					switch(m_SurpriseryStore.CollectionState){
						case SurpriseryColletionState.VIEW_UNLOCKED:
							if(m_SurpriseryStore.SupItem != null)
							{
								m_Reload = false;
								m_CurFamily = m_SurpriseryStore.SupItem.Family;
								m_CurrentUnlockedItems = m_CurFamily.unlockedCount;
								TabManager.SetFamily(m_CurFamily);
								// Passing SupItem lets the scroller position on that item rather
								// than just listing the family.
								Scroller.UpdateData(m_CurFamily.ItemList, m_SurpriseryStore.SupItem);
								SetBackgroundColor();
								Camera.main.backgroundColor = m_CurFamily.GetColor();
							}
							break;
						case SurpriseryColletionState.VIEW_COLLECTION:
							if(m_SurpriseryStore.SupItem != null)
							{
								m_Reload = false;
								m_CurFamily = m_SurpriseryStore.SupItem.Family;
								m_CurrentUnlockedItems = m_CurFamily.unlockedCount;
								TabManager.SetFamily(m_CurFamily);
								Scroller.UpdateData(m_CurFamily.ItemList, m_SurpriseryStore.SupItem);
								SetBackgroundColor();
								Camera.main.backgroundColor = m_CurFamily.GetColor();
							}
							else {
								// Rebuilds only when the store has a family, no item is open, and
								// the family changed, a reload is pending or its unlock count
								// moved. For example, a cached count of 3 against a store count of
								// 4 triggers a rebuild.
								if(m_SurpriseryStore.CurrentFamily != null && m_SurpriseryStore.CurrentItem == null && (m_CurFamily != m_SurpriseryStore.CurrentFamily || m_Reload || m_SurpriseryStore.CurrentFamily.unlockedCount != m_CurrentUnlockedItems)){
									m_CurrentUnlockedItems = m_SurpriseryStore.CurrentFamily.unlockedCount;
									m_Reload = false;
									m_CurFamily = m_SurpriseryStore.CurrentFamily;
									Scroller.UpdateData(m_CurFamily.ItemList);
									TabManager.SetFamily(m_CurFamily);
									SetBackgroundColor();
									Camera.main.backgroundColor = m_CurFamily.GetColor();
								}
								// Fallback for a first visit with nothing selected: shows the
								// family with the most unlocked items.
								if(m_SurpriseryStore.CurrentFamily == null && m_CurFamily == null && m_SurpriseryStore.SurpriseInfo != null){
									var curFamily = m_SurpriseryStore.FamilyWithMostUnlockedItems;
									m_CurrentUnlockedItems = curFamily.unlockedCount;
									m_Reload = false;
									m_CurFamily = curFamily;
									Scroller.UpdateData(curFamily.ItemList);
									TabManager.SetFamily(curFamily);
									SetBackgroundColor();
									Camera.main.backgroundColor = m_CurFamily.GetColor();
								}
							}
							// Leaving item view restores the title and deselects the cell that was
							// opened.
							if(m_CurItem != null)
							{
								Title.DOFade(1.0f, 1.0f);
								m_CurItem.CellItem.Deselect();
								m_CurItem = null;
							}
							break;
						case SurpriseryColletionState.VIEW_ITEM:
							// Fades the title out while the item view is open; it fades back in at
							// the VIEW_COLLECTION branch.
							if(m_SurpriseryStore.CurrentItem != null)
							{
								Title.DOFade(0.0f, 1.0f);
								m_CurItem = m_SurpriseryStore.CurrentItem;
								SurpriseItemView.Open(m_CurItem);
							}
							break;
					}
					RefreshProgressBar();
				}
			}else{
				// Hidden state: keeps the reload flag so a later NORMAL refresh rebuilds even when
				// the family has not changed.
				m_Reload = true;
				CollectionView.SetActive(false);
				CameraObject.SetActive(false);
				ToggleBackground(false);
			}
		}
		
		/// <summary>
		/// Tints each background layer with the family colour blended toward white by (i + 1) ×
		/// 0.1. Layer 0 gets 10% white and layer 2 gets 30%. Every child of a layer must have a
		/// second child carrying a SpriteRenderer.
		/// </summary>
		private void SetBackgroundColor(){
			for(var i = 0; i < BackgroundList.Count; i++){
				var newColor = Color.Lerp(m_CurFamily.GetColor(),Color.white, (i + 1) * .1f);
				for(var j = 0; j < BackgroundList[i].transform.childCount; j++){
					BackgroundList[i].transform.GetChild(j).GetChild(1).GetComponent<SpriteRenderer>().color = newColor;
				}
			}
		}
		
		private void OnDestroy()
		{	if(!m_Uregistered)
			{
				m_Uregistered = true;
				SurpriseryStore.Instance.UnregisterObserver(this);
			}
		}

		public void OpenQRReader(){
			// Ignored while an item is open.
			if(m_SurpriseryStore.CurrentItem != null){
				return;
			}
			if(!InternetChecker.Instance.HasInternet){
				MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"));
			} else if (m_SurpriseryStore.SurpriseInfo != null && m_SurpriseryStore.SIUpToDate) {
				var camPermissionState = DeviceUtils.NativeCheckCamPermission();
				// A permission state of 0 lets the reader open; any other value shows the camera
				// message.
				if(camPermissionState == 0){
					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.SUP_OPEN_QRREADER, null));
				} else {
					MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("NO_CAMERA_AUTHORIZED"));
				}
			} else {
				MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"));
			}
		}
		
		/// <summary>
		/// Counts unlocked items across all families and passes total and unlocked to the bar; 20
		/// items with 5 unlocked gives SetProgress(20, 5). SurpriseInfo is non-null here because
		/// Refresh returns earlier when it is missing.
		/// </summary>
		private void RefreshProgressBar()
		{
			var currentIndex = 0;
			foreach(KeyValuePair<int, SurpriseItem> pair in m_SurpriseryStore.SurpriseInfo.AllItemList)
			{
				if(pair.Value.unlocked)
				{
					currentIndex++;
				}
			}
			if(ProgressBar != null){
				ProgressBar.SetProgress(m_SurpriseryStore.SurpriseInfo.AllItemList.Count, currentIndex);
			}
		}
		
		public void ProcessBackButton(){
			// Back is ignored while an item is open or the screen is not in the NORMAL state.
			if(m_SurpriseryStore.CurrentItem != null || m_SurpriseryStore.RenderState != SurpriseryRenderState.NORMAL){return;}
			
			if(m_SurpriseryStore.RenderState == SurpriseryRenderState.NORMAL){
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG, null));
			}
		}
		
		/// <summary>
		/// Here a code of 0 means the camera is not authorized, the opposite of the 0 returned by
		/// NativeCheckCamPermission in OpenQRReader. int.Parse throws on a non-numeric code.
		/// </summary>
		private void IOSCameraPermissionHandler(string code){
			var intCode = int.Parse(code);
			if(intCode == 0){
				MessageBox.Instance.ShowMessageAsync(string.Empty, MKLanguageManager.Instance.GetTextValue("NO_CAMERA_AUTHORIZED"));
			}else{
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.SUP_OPEN_QRREADER, null));
			}
		}
	}
}

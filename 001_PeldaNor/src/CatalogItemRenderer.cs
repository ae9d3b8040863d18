/*
 * Draws one catalog tile in the scroller and turns taps on it into Flux actions. CatalogRenderer
 * calls RenderCatalogItem when a cell becomes visible. That call resets per-item state, starts or
 * defers the thumbnail load, passes downloadable content to the download badge, and picks a greyed
 * material when offline. A tap starts the OnItemClicked coroutine, which waits briefly and then
 * dispatches an action chosen by the item's flags. Image loads share a static flag, which Update
 * and LateUpdate use to defer extra loads to a later frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using PeldaNor;
using Flux;
using PeldaNor.Cache;
using PeldaNor.Flux;

public class CatalogItemRenderer : EnhancedScrollerCellView {
	
	public RawImage rawImage;
	public Button button;
	public bool isDefaultItem = false;

	/// <summary>
	/// Delay in seconds between the tap and the dispatched action; it is applied after the
	/// navigation-state check.
	/// </summary>
	private float waitBeforeAcknowledgeClick = 0.25f;
	public CatalogItem Item { get; private set; }

	public Animator animator;
	public GameObject shadow;

	public CatalogItemBackgroundDownloadRenderer backgroundDownloadRenderer;

	/// <summary>
	/// Shared by every instance. RenderCatalogItem sets it when it starts a load and LateUpdate
	/// clears it, so only the first such call in a frame loads at once and later calls set
	/// WaitingToLoadImage instead.
	/// </summary>
	static bool LoadImageRequestedThisFrame = false;
	bool WaitingToLoadImage = false;

	/// <summary>
	/// Height that CatalogRenderer.GetCellViewSize returns for every cell, whatever the item.
	/// </summary>
	public static float cellSize = 286;

	public Material NoNetMaterial;

	/// <summary>
	/// The navigation state is checked once, before the wait. Planet and surprisery references are
	/// dispatched before the network check, so they open even when offline.
	/// </summary>
	private IEnumerator OnItemClicked(CatalogItem item) {

		if (item == null)
			yield break;

		if (AppNavigationStore.Instance.CurrentNavigationState != AppNavigationStore.AppNavigationState.Catalog)
			yield break;

		yield return new WaitForSeconds(waitBeforeAcknowledgeClick);

		if (item.isReferenceToPlanetSection)
		{
			FluxAction action = new FluxAction(FluxActionType.OPEN_PLANET, null);
			FluxDispatcher.Instance.Dispatch(action);
		}
		else if (item.isReferenceToSurpriserySection)
		{
			FluxAction action = new FluxAction(FluxActionType.OPEN_SURPRISERY, null);
			FluxDispatcher.Instance.Dispatch(action);
		}
		else
		{
			// Offline, only uncached downloadable content is blocked; sections and cached items
			// make IsInternetRequiredToConsumeItem return false.
			if (IsInternetRequiredToConsumeItem(item) && IsInternetNotAvailable())
			{
				Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"), false);
				yield break;
			}

			if (item.isSection)
			{
				if (item.isReferenceToDrawingsSection)
				{
					FluxAction action = new FluxAction(FluxActionType.OPEN_CREATOR, null);
					FluxDispatcher.Instance.Dispatch(action);
				}
				else
				{
					FluxAction action = new FluxAction(FluxActionType.OPEN_CATALOG_SECTION, item.section);
					FluxDispatcher.Instance.Dispatch(action);
				}
			}
			else if (item.isKAMContent || item.isHTMLContent)
			{
				FluxAction action = new FluxAction(FluxActionType.DOWNLOAD_AND_OPEN_CATALOG_ITEM, item);
				FluxDispatcher.Instance.Dispatch(action);
			}
            else if (item.isVideoContent)
            {
                // The playlist is the section's video items plus the index of the tapped one;
                // IndexOf returns -1 if the item is not in that list.
                CatalogSection currentSection = CatalogStore.Instance.currentSection;
                List<CatalogItem> videoItems = currentSection.videoItems;
                CatalogItemContentPlayList playList = new CatalogItemContentPlayList()
                {
                    Items = videoItems,
                    CurrentItemIndex = videoItems.IndexOf(item)
                };

                FluxAction action = new FluxAction(FluxActionType.OPEN_CATALOG_ITEM_CONTENT_PLAY_LIST, playList);
                FluxDispatcher.Instance.Dispatch(action);
            }
			else
			{
				FluxAction action = new FluxAction(FluxActionType.OPEN_CATALOG_ITEM, item);
		        FluxDispatcher.Instance.Dispatch(action);
			}
		}
	}

	/// <summary>
	/// Returns false for sections, for items with no download URL and for items already cached;
	/// returns true only for content that would have to be fetched.
	/// </summary>
	private bool IsInternetRequiredToConsumeItem(CatalogItem item)
	{
		if (item.isSection)
			return false;

		if (string.IsNullOrEmpty(item.downloadURL))
			return false;

		object va;
		if (CacheManager.Instance.IsResourceInCache(item.downloadURL, out va))
			return false;

		return true;
	}

	private bool IsInternetNotAvailable()
	{
		return !InternetChecker.Instance.HasInternet;
	}

	void Start () {

		// The lambda reads Item at tap time, so it acts on whichever item was rendered last.
		this.button.onClick .AddListener(() => { StartCoroutine(OnItemClicked(Item)); });
	}
	
	/// <summary>
	/// Cells can be given a new item, so the wait flag and animator booleans are reset before the
	/// new item is stored. Only default-item cells load a thumbnail; a null image URL clears the
	/// texture and logs a warning.
	/// </summary>
	public void RenderCatalogItem(CatalogItem item) {

		WaitingToLoadImage = false;
		animator.SetBool("visible", true);
		animator.SetBool("click", false);

		this.Item = item;
		if (isDefaultItem) {
			if(item.imageURL != null) {
				if (!LoadImageRequestedThisFrame) {
					WaitingToLoadImage = false;
					LoadImageRequestedThisFrame = true;
					LoadImage();
				} else {
					WaitingToLoadImage = true;
				}
			}
			else {
				this.LogWarning("Image url is null for item " + item);
				rawImage.texture = null;
			}
		}

		// The badge is shown only for content with a download URL; any other item hides it, so a
		// previous item's badge does not stay visible.
		if (backgroundDownloadRenderer != null) {
			if (item.isContent && item.downloadURL != null)
				backgroundDownloadRenderer.RenderCatalogItemBackgroundDownload(item);
			else
				backgroundDownloadRenderer.HideDownloadBadge();
		}

		InvalidateMaterial();
	}

	private void LoadImage() {
		// The load is keyed by this GameObject, which OnDisable uses to cancel it. It also
		// receives CatalogStore's loading-image URL, and its last callback is empty.
		ImageHelper.LoadImage(
			gameObject, 
			Item.imageURL, 
			CatalogStore.Instance.LoadingItemImageURL, 
			SetTexture,
			() => {});
	}

	void OnDisable() {
		ImageHelper.CancelLoadImage(gameObject);
	}

	/// <summary>
	/// Starts a deferred load once no RenderCatalogItem call in this frame has set the static flag;
	/// it does not set the flag itself.
	/// </summary>
	void Update() {
		if (LoadImageRequestedThisFrame == false 
			&& WaitingToLoadImage) {

			WaitingToLoadImage = false;
			LoadImage();
		}
	}

	void LateUpdate() {
		LoadImageRequestedThisFrame = false;
	}

	/// <summary>
	/// Crops a landscape texture to a centered square through uvRect. For 400x300, tmp is 100, uv.x
	/// is 100/400/2 = 0.125 and uv.width is 0.75, which shows the middle 300 pixels. A square
	/// texture gives 0 and 1; a taller one makes uv.x negative and the width above 1.
	/// </summary>
	void SetTexture(Texture2D texture) {

		rawImage.texture = texture; 

		float tmp = texture.width - texture.height;
		Rect uv = rawImage.uvRect;
		uv.x = tmp / (float)texture.width / 2;
		uv.width = 1 - uv.x * 2;
		rawImage.uvRect = uv;

	}

	/// <summary>
	/// Online, the material is always cleared. Offline, uncached content with a download URL gets
	/// NoNetMaterial, and a section reference gets it only when nothing below it is cached. Any
	/// other item keeps its current material.
	/// </summary>
	private void InvalidateMaterial()
	{
		if (!InternetChecker.Instance.HasInternet)
		{
			if(Item.itemType == CatalogItem.ItemType.Content)
			{
				if (!string.IsNullOrEmpty(Item.downloadURL) && !CacheManager.Instance.IsResourceInCache(Item.downloadURL))
					rawImage.material = NoNetMaterial;
				else
					rawImage.material = null;
			}
			else if (Item.section != null)
			{
				bool sectionHasContext = GetSubItemContent(Item.section);

				if(!sectionHasContext)
					rawImage.material = NoNetMaterial;
				else
					rawImage.material = null;
			}
		}
		else
			rawImage.material = null;
	}

	/// <summary>
	/// Depth-first search through nested sections that returns true at the first item whose
	/// download URL is cached; a section with null items counts as empty.
	/// </summary>
	bool GetSubItemContent(CatalogSection section)
	{
		bool hasContent = false;

		if (section.items == null)
			return false;
		
		for (int i = 0; i < section.items.Count; i++)
		{
			CatalogItem secItem = section.items[i];

			if(secItem.isSection)
				hasContent = GetSubItemContent(secItem.section);
			else if (!string.IsNullOrEmpty(secItem.downloadURL))
			{
				if (CacheManager.Instance.IsResourceInCache(secItem.downloadURL))
					hasContent = true;
			}

			if (hasContent)
				return true;
		}	

		return false;
	}
}

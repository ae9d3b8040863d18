/*
 * Tints a background to match the app section on screen. It observes the catalog, navigation and
 * download stores and, on relevant events, picks a colour from the inspector fields. It then
 * tweens either the attached Camera's background or every MeshRenderer and SpriteRenderer under
 * this object towards that colour over half a second. CurrentColor does the choosing, and white
 * means no match. Observers are added in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Sprites;
using Flux;
using PeldaNor;
using PeldaNor.Flux;
using DG.Tweening;

public class NewHomeBackgroundColorRenderer : MonoBehaviour, IFluxStoreObserver {
	
	public Color HomeSectionColor;
	public Color GameSectionColor;
	public Color VideoSectionColor;
	public Color StoriesSectionColor;
	public Color PaitingSectioncolor;
	public Color SurpriserySectionColor;
	public Color PlanetSectionColor;
	public bool IsCamera;
	public bool Recursive;
	
	// Use this for initialization
	void Start ()
	{
		CatalogStore.Instance.RegisterObserver ((IFluxStoreObserver)this);
		AppNavigationStore.Instance.RegisterObserver ((IFluxStoreObserver)this);
		DownloadStore.Instance.RegisterObserver ((IFluxStoreObserver)this);
		
		// Paints once at startup, since no store event arrives until something changes.
		UpdateColors ();
	}
	
	void OnDestroy ()
	{
		CatalogStore.Instance.UnregisterObserver ((IFluxStoreObserver)this);
		AppNavigationStore.Instance.UnregisterObserver ((IFluxStoreObserver)this);
		DownloadStore.Instance.UnregisterObserver ((IFluxStoreObserver)this);
	}
	
	#region IFluxStoreObserver implementation		
	
	public void Refresh (IFluxEvent refreshEvent)
	{
		// Download start and cancel matter because in the Catalog state an in-progress download
		// overrides the section colour; every other event is ignored.
		if (refreshEvent is CatalogSectionChanged
			|| refreshEvent is AppNavigationStateChanged
			|| refreshEvent is DownloadStarted
		    || refreshEvent is DownloadCancelled)
		{	
			UpdateColors ();
		}
	}
	#endregion
	
	void UpdateColors ()
	{   
		Color color = CurrentColor;
		// White acts as the "no match" result, so nothing is retinted; a colour field set to pure
		// white is therefore never applied either.
		if (color != Color.white) {
			if(IsCamera)
			{
				GetComponent<Camera>().DOColor(color,0.5f);
			}
			else
			{
				// GetComponentsInChildren also returns renderers on this object itself, not only
				// on descendants.
				MeshRenderer[] list = GetComponentsInChildren<MeshRenderer>();		
				list.ForEach((renderer) => {
					ChangeMeshRendererColor(renderer,color);		
				});		

				SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();		
				sprites.ForEach((renderer) => {
					ChangeSpriteRendererColor(renderer,color);		
				});		
			}
		}
	}
	
	Color CurrentColor {
		get {
			if (AppNavigationStore.Instance.CurrentNavigationState == AppNavigationStore.AppNavigationState.Creator) {
				return PaitingSectioncolor;
			} else if (AppNavigationStore.Instance.CurrentNavigationState == AppNavigationStore.AppNavigationState.Planet) {
				return PlanetSectionColor;
			} else if (AppNavigationStore.Instance.CurrentNavigationState == AppNavigationStore.AppNavigationState.Surprisery
			        || AppNavigationStore.Instance.CurrentNavigationState == AppNavigationStore.AppNavigationState.Machine) {
				return SurpriserySectionColor;
			} else if (AppNavigationStore.Instance.CurrentNavigationState == AppNavigationStore.AppNavigationState.Catalog) {

				#region Download
				// A foreground download wins over the section: in the home section with a video
				// downloading, the result is VideoSectionColor. A download of another subtype
				// falls through to the section check below.
				if (DownloadStore.Instance.IsDownloadInProgress) {
					CatalogItem item = DownloadStore.Instance.currentForegroundDownload.item;

					if (item.itemSubType == CatalogItem.ItemSubType.Game) {
						return GameSectionColor;
					} else if (item.itemSubType == CatalogItem.ItemSubType.Video) {
						return VideoSectionColor;
					} else if (item.itemSubType == CatalogItem.ItemSubType.Story) {
						return StoriesSectionColor;
					}
				}

				#endregion
				
				#region Catalog
				CatalogSection section = CatalogStore.Instance.currentSection;
				if(section.isGamesSection){
					return GameSectionColor;
				}else if(section.isVideoSection){
					return VideoSectionColor;
				}else if(section.isStoriesSection){
					return StoriesSectionColor;
				}else if(section.isHomeSection){
					return HomeSectionColor;
				}
				#endregion
			}else if(AppNavigationStore.Instance.CurrentNavigationState == AppNavigationStore.AppNavigationState.Content){
				#region CONTENT
				CatalogItem content = AppNavigationStore.Instance.contentItemToRender;
				if (content.itemSubType == CatalogItem.ItemSubType.Game) {
					return GameSectionColor;
				} else if (content.itemSubType == CatalogItem.ItemSubType.Video) {
					return VideoSectionColor;
				} else if (content.itemSubType == CatalogItem.ItemSubType.Story) {
					return StoriesSectionColor;
				}
				#endregion
			}
			return Color.white;
		}
	}

	void ChangeMeshRendererColor (MeshRenderer meshRenderer, Color color){
		// Compares against the shared material to skip a redundant tween; accessing material gives
		// the renderer its own material instance before tweening.
		if (meshRenderer.sharedMaterial.color != color)
			meshRenderer.material.DOColor(color,0.5f);
	}

	void ChangeSpriteRendererColor (SpriteRenderer sr, Color color){
		// Skips starting a tween when the sprite already has the target colour.
		if (sr.color != color) {
			sr.DOColor (color, 0.5f);
		}
	}
}

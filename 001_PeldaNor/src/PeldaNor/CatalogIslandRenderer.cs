/*
 * Draws one island on the home catalog. Branded islands load their image when they become visible.
 * When offline, the island is dimmed with NoNetMaterial if nothing it leads to is cached. Its
 * parent is scaled by how far the camera scroll position is from the island. A click is routed to
 * the flux action that matches the item type. Focus is polled from NewHomeCameraRenderer each
 * frame, and only the transitions start or pause DOTween loops and change the Animator speed.
 * Start depends on the prefab hierarchy: tweens on the parent and grandparent, and cloud objects
 * at parent children 1 and 2.
 */
using UnityEngine;
using UnityEngine.UI;
using Flux;
using PeldaNor.Flux;
using DG.Tweening;
using UnityEngine.EventSystems;
using AdvancedInspector;
using MK = PeldaNor;

/// <summary>
/// Scale range used by UpdateZoomFactor: MaxScale when the camera sits exactly on the island,
/// MinScale at MaxDistance of scroll progress or more.
/// </summary>
[CreateAssetMenu]
public class CatalogIslandRendererZoomFactorInfo : ScriptableObject
{
	public float MinScale = 1f;
	public float MaxScale = 1.25f;
	public float MaxDistance = 0.1f;
}

namespace PeldaNor
{
	public class CatalogIslandRenderer : MonoBehaviour, IPointerClickHandler
	{

		public float ImageRendererRatio = 1f;
		public float ImageRendererWorldSize = 4.5867f; 

		public float AnimationSpeedFocused = 1.5f;
		public float AnimationSpeedUnfocused = 0.5f;
		public CatalogItem Item;

		public bool IsBrandedContent;
        public int itemIndex;
		public SpriteRenderer ImageRenderer;
		/// <summary>
		/// Scroll progress at which this island is centred. It is compared with
		/// NewHomeCameraRenderer.CurrentScrollProgress.
		/// </summary>
		public float InSectionScrollProgress;
		public NewHomeCameraRenderer NewHomeCameraRenderer;

		public CatalogIslandRendererZoomFactorInfo ZoomFactorInfo;
		public Material NoNetMaterial;

		/// <summary>
		/// The renderer's material before any offline swap, kept so it can be restored.
		/// </summary>
		private Material _DefaultMaterial;

		private DG.Tweening.DOTweenAnimation focusAnimationLoop;
		private DG.Tweening.DOTweenAnimation focusedAnimation;

		/// <summary>
		/// Focus state from the previous frame, so the focus handlers run once per transition
		/// instead of every frame.
		/// </summary>
		private bool focused = false;

		private Animator animator;


		void Start()
		{
			this.focusedAnimation = this.transform.parent.parent.GetComponent<DG.Tweening.DOTweenAnimation>();
			// The parent needs at least two DOTweenAnimation components; the second one is the
			// looping focus tween.
			this.focusAnimationLoop = this.transform.parent.GetComponents<DG.Tweening.DOTweenAnimation>()[1];
			this.animator = this.GetComponent<Animator>();
			
			UpdateClouds();
		}

		private void UpdateClouds()
		{
			// Islands that reference one of the six named sections show child 1; every other item
			// shows child 2.
			Transform BTS = this.transform.parent.GetChild(1);
			Transform Normal = this.transform.parent.GetChild(2);

			if(this.Item.isReferenceToDrawingsSection || this.Item.isReferenceToGamesSection || this.Item.isReferenceToPlanetSection || 
			   this.Item.isReferenceToStoriesSection || this.Item.isReferenceToSurpriserySection || this.Item.isReferenceToVideosSection)
			{
				BTS.gameObject.SetActive(true);
				Normal.gameObject.SetActive(false);
			}
			else
			{
				BTS.gameObject.SetActive(false);
				Normal.gameObject.SetActive(true);
			}
		}

		[Inspect]
		private void FocusMe()
		{
			this.NewHomeCameraRenderer.FocusIsland(this);
		}

		public void OnBecameVisible()
		{
			// Only branded islands load images and adjust their material; others keep the prefab's
			// sprite and material.
			if (!this.IsBrandedContent)
			{
				return;
			}
            if (this.Item.imageURL != null)
            {
				ImageHelper.LoadSpriteToFit (this.ImageRenderer.gameObject, ImageRendererRatio, ImageRendererWorldSize, this.Item.imageURL, CatalogStore.Instance.LoadingItemImageURL, (Sprite arg0) => 
                {
                    this.ImageRenderer.sprite = arg0;
                });
            }
            else
            {
                this.LogWarning("Image url is null for item " + this.Item);
				this.ImageRenderer.sprite = null;
            }
			
			InvalidateMaterial();
		}

		private void InvalidateMaterial()
		{
			// Captured on first use only, so later swaps to NoNetMaterial can be undone.
			if (_DefaultMaterial == null )
			{
				this._DefaultMaterial = this.ImageRenderer.material;
			}

			if (!Singleton<InternetChecker>.Instance.HasInternet )
			{
				//CATALOG ITEM
				if (this.Item.itemType == CatalogItemType.Item)
				{
					// Offline, a plain item is dimmed only when it has a download URL that is not
					// cached. Items without a URL keep the default material.
					if (!string.IsNullOrEmpty(Item.downloadURL) && !MK.Cache.CacheManager.Instance.IsResourceInCache(Item.downloadURL))
					{
						this.ImageRenderer.material = NoNetMaterial;
					}
					else
					{
						this.ImageRenderer.material = _DefaultMaterial;
					}
				}
				//CATALOG SECTION
				else if (this.Item.section != null)
				{
					bool availableSubContent = GetSubItemContent(this.Item.section);
					if (!availableSubContent)
					{
						this.ImageRenderer.material = NoNetMaterial;
					}

					else
					{
						this.ImageRenderer.material = _DefaultMaterial;
					}
				}
			}
			else//HAS INTERNET
			{
				this.ImageRenderer.material = _DefaultMaterial;
			}
		}

		/// <summary>
		/// Depth-first search that returns true as soon as any leaf has a non-empty download URL in
		/// the cache. A null item list, or a tree with no cached leaves, gives false. Leaves
		/// without a URL never count.
		/// </summary>
		private bool GetSubItemContent(CatalogSection section)
		{
			bool internetAvailable = false;

			if (section.items == null)
			{
				return false;
			}

			for( int i = 0; i < section.items.Count; i++)
			{
				var item = section.items[i];
				if (item.isSection)
				{
					// A subsection's result overwrites the flag. Because the loop returns on the
					// first true, the flag is false whenever the loop continues.
					internetAvailable = GetSubItemContent(item.section);
				}
				else if(!string.IsNullOrEmpty(item.downloadURL) && MK.Cache.CacheManager.Instance.IsResourceInCache(item.downloadURL))
				{
					internetAvailable = true;
				}

				if(internetAvailable)
                {
					return true;
                }
			}

			return internetAvailable;
		}


		public void OnPointerClick( PointerEventData eventData )
		{
			// Clicks only act on the home section.
			if (!CatalogStore.Instance.currentSection.isHomeSection)
            {
                return;
            }

			OnItemClicked(this.Item);
        }

		private void OnItemClicked(CatalogItem item)
        {
			// While zoomed out, a click only zooms toward this island and opens nothing.
			if (this.NewHomeCameraRenderer.ZoomedOut)
            {
				this.NewHomeCameraRenderer.ToggleZoom(this);
                return;
            }

            bool focusOnThisIsland = true;
			SceneNavigator.Instance.WaitingTimeBeforeSceneChange = 0.5f;
            if (item.isReferenceToPlanetSection)
            {
				FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_PLANET));
			}
			else if (item.isReferenceToSurpriserySection)
			{
				// An available daily surprise needs the network to open the machine. Without one,
				// the surprisery opens regardless of connection.
				if (SurpriseryStore.Instance.IsDailySurpriseAvailable())
				{
					if (Singleton<InternetChecker>.Instance.HasInternet)
					{
						FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_MACHINE));
					}
					else
					{
						focusOnThisIsland = false;
						Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"));
					}
				}
				else
				{
					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_SURPRISERY));				
				}
			}
			else if (IsInternetRequiredToConsumeItem(item) && IsInternetNotAvailable())
            {
                Singleton<MessageBox>.Instance.ShowMessageAsync(string.Empty, Singleton<MKLanguageManager>.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"));
				focusOnThisIsland = false;
            }
            else if (item.isSection)
            {
                if (item.isReferenceToDrawingsSection)
                {
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CREATOR));
                }
                else
                {
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG_SECTION, item.section));
                }
            }
            else if (item.isKAMContent || item.isHTMLContent)
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.DOWNLOAD_AND_OPEN_CATALOG_ITEM, item));
            }
            else if (item.isVideoContent)
            {
                // The play list is the current section's video items, starting at the clicked
                // item's position in that list.
                var section = CatalogStore.Instance.currentSection;
                var list = section.videoItems;
                var playList = new CatalogItemContentPlayList()
                {
                    Items = list,
                    CurrentItemIndex = list.IndexOf(item)
                };
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG_ITEM_CONTENT_PLAY_LIST, playList));
            }
            else if (item.isStoryPlayerContent)
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG_ITEM, item));
            }
            else
            {
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.OPEN_CATALOG_ITEM, item));
            }

            // The island is focused on every path except those that showed the network error.
            if (focusOnThisIsland)
            {
				this.NewHomeCameraRenderer.FocusIsland(this);
            }
        }

		private void OnIslandFocused()
		{
			this.PlayFocusAnimation();
			IncreaseAnimationSpeed();

			// Registers this island with the camera renderer as its focused island.
			NewHomeCameraRenderer.FocusedIslandRenderer = this;
		}

		private void OnIslandUnfocused()
		{	
			this.StopFocusAnimation();
			DecreaseAnimationSpeed();
		}

		private void IncreaseAnimationSpeed()
        {
			this.animator.SetFloat("Speed", this.AnimationSpeedFocused);
		}

		private void DecreaseAnimationSpeed()
        {
			this.animator.SetFloat("Speed", this.AnimationSpeedUnfocused);
		}

		public void PlayFocusAnimation()
		{
			this.focusAnimationLoop.tween.Play();
			// The one-shot focus tween replays from its start, while the loop resumes from where
			// it was paused.
			this.focusedAnimation.tween.Restart(true);
			this.focusedAnimation.tween.Play();
		}

		public void StopFocusAnimation()
		{
			this.focusAnimationLoop.tween.Pause();
		}

		void Update()
		{
			if (!focused && NewHomeCameraRenderer.IsCurrentlyFocusedIslandRenderer (this))
			{
				OnIslandFocused();
				focused = true;
			}
			else if (focused && !NewHomeCameraRenderer.IsCurrentlyFocusedIslandRenderer(this))
			{
				OnIslandUnfocused();
				focused = false;
			}

			UpdateZoomFactor();
		}

		private void UpdateZoomFactor()
        {
			var parent = this.transform.parent;
			if (this.NewHomeCameraRenderer.ZoomedOut)
			{
				// Zoomed out, every island uses the fixed 1.2 scale and distance is ignored.
				parent.localScale = new Vector3(1.2f, 1.2f, 1f);
				return;
			}

			var camPos = NewHomeCameraRenderer.CurrentScrollProgress;
			var distance = Mathf.Abs(camPos - this.InSectionScrollProgress);
			//100 percent distance would mean distance of 0.1
			var distPercentage = distance / this.ZoomFactorInfo.MaxDistance;

			// Example: with MaxDistance 0.1 and distance 0.05, the percentage is 0.5, so the scale
			// is Lerp(1, 1.25, 0.5) = 1.125. At a distance of 0.1 or more, t is 0 or below, which
			// Mathf.Lerp clamps to MinScale.
			var scale = Mathf.Lerp(this.ZoomFactorInfo.MinScale, this.ZoomFactorInfo.MaxScale, 1f - distPercentage);
			var newScale = new Vector3(scale, scale, 1f);
			parent.localScale = newScale;
		}

		/// <summary>
		/// True only for a non-section item whose download URL is set and not yet cached.
		/// </summary>
		private bool IsInternetRequiredToConsumeItem(CatalogItem item)
		{
			if (item.isSection)
			{
				return false;
			}
			
			if (string.IsNullOrEmpty(item.downloadURL))
			{
				return false;
			}

			if (MK.Cache.CacheManager.Instance.IsResourceInCache(item.downloadURL))
				return false;
			return true;
		}

		private bool IsInternetNotAvailable()
		{
			return Singleton<InternetChecker>.Instance.HasInternet == false;
		}
	}
}

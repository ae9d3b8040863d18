using DG.Tweening;
using FluxUnity;
using PeldaNor.Cache;
using UnityEngine;

/// <summary>
/// Renderer to display a generic Island in the Hub Screen.
/// 
/// A Island is the content container that user picks to 
/// navigate to some content app, article, group, game, 
/// story player, etc.
/// 
/// Island is a "ground slice" following the shape of a spiral
/// line where the content renderings will happen.
/// 
/// Island contains two spirtes: one for the content image
/// and other for the content logo.
/// 
/// Those sprites can load the image of the content and hold
/// their place while the image renders (when the image 
/// is ready for display, the sprite will korrektly adjust
/// its size from scratch with only on asset switch).
/// </summary>
namespace PeldaNor
{
    /// <summary>
    /// Observes HubNavigatorStore from Start until OnDestroy and scales its parent every frame by
    /// distance from the current scroll position.
    /// </summary>
    public class HubIslandRenderer : FluxBaseRenderer
    {
        [Header("Generic Island")]
        [SerializeField]
        private SpriteRenderer _ImageRenderer;

        [SerializeField]
        private SpriteRenderer _LogoRenderer;

        [SerializeField]
        private Material _NoNetMaterial;

        [SerializeField]
        private float _AnimationSpeedFocused = 1.5f;

        [SerializeField]
        private float _AnimationSpeedUnfocused = 0.5f;

        [Header("Shared")]
        [SerializeField]
        private Animator _Animator;

        private Material _DefaultMaterial;
        private bool _Focused = false;
        private DOTweenAnimation _FocusedAnimationLoop;
        private DOTweenAnimation _FocusedAnimation;


        private Transform _DefaultClouds;
        private Transform _BrandedClouds;

        private IslandResources _IslandResources;

        #region IFluxStoreObserver

        private bool _Unregistred = false;

        #endregion

        public ICatalogItem Item { get; set; }
        public float ScrollPos { get; private set; }

        public int RenderIndex { get; private set; }

        #region Unity lifecycle

        void Start()
        {
            // Relies on the prefab hierarchy: the grandparent holds the focus tween and the parent
            // holds at least two DOTweenAnimation components, of which the second is the looping
            // one.
            _FocusedAnimation = this.transform.parent.parent.GetComponent<DOTweenAnimation>();
            _FocusedAnimationLoop = this.transform.parent.GetComponents<DOTweenAnimation>()[1];

            // Registration happens in Start, so focus events dispatched before this island's first
            // frame are not received; MKHubCameraIntroFinished re-checks the store's focused
            // island to cover that.
            HubNavigatorStore.Instance.RegisterObserver(this);
        }

        private void OnDestroy()
        {

            // The store may already be destroyed during scene teardown, so InstanceExists is
            // checked before Instance is touched.
            if (!_Unregistred && HubNavigatorStore.InstanceExists)
            {
                HubNavigatorStore.Instance.UnregisterObserver(this);
                _Unregistred = true;
            }
        }

        void Update()
        {
            UpdateZoomFactor();
        }

        void OnDisable()
        {
            // Cancels a pending download for this URL so a disabled island does not receive the
            // sprite later.
            if (Item != null && !string.IsNullOrEmpty(Item.ImageURL))
            {
                ImageHelper.CancelLoadImage(Item.ImageURL);
            }
        }

        #endregion

        /// <summary>
        /// Setup the content container for rendering.
        /// </summary>
        public void SetData(float scrollPos, int renderIndex, ICatalogItem item, Transform defaultClouds, Transform brandedContent, IslandResources resources)
        {
            // ScrollPos must be set before the first Update, since UpdateZoomFactor reads it every
            // frame.
            ScrollPos = scrollPos;
            RenderIndex = renderIndex;
            Item = item;
            _DefaultClouds = defaultClouds;
            _BrandedClouds = brandedContent;
            _IslandResources = resources;

            UpdateClouds();
            RenderImage();
        }

        /// <summary>
        /// Request a network download to display the 
        /// Image and Logo (overimage) sprites.
        /// </summary>
        void RenderImage()
        {
            // A disabled renderer starts no download; the image stays empty until SetData or
            // RenderImage runs again while enabled.
            if (_ImageRenderer == null || !enabled) return;

            if (Item.ImageURL != null)
            {
                // Callbacks are empty because the image renderer stays visible while loading and
                // keeps its previous sprite.
                ImageHelper.LoadSprite(_ImageRenderer, Item.ImageURL, () => { }, () => { }, null, SpriteMeshType.FullRect, null, false, 115f);
            }
            else
            {
                _ImageRenderer.sprite = null;
            }

            if (_LogoRenderer != null)
            {
                if (Item.LogoURL != null)
                {
                    // The logo is hidden until its sprite arrives so the placeholder never shows;
                    // it stays hidden if loading fails.
                    _LogoRenderer.enabled = false;
                    ImageHelper.LoadSprite(_LogoRenderer, Item.LogoURL, () => _LogoRenderer.enabled = true, null, null, SpriteMeshType.FullRect, null, false, 150f);
                }
                else
                {
                    _LogoRenderer.enabled = false;
                }
            }

            InvalidateMaterial();
        }

        /// <summary>
        /// Toggles the material offline one whenever the 
        /// device has no internet access AND the content
        /// can't be openned offline (is not cached).
        /// </summary>
        void InvalidateMaterial()
        {
            // The first material seen is kept as the default so it can be restored after the
            // offline material was applied.
            if (_DefaultMaterial == null)
            {
                _DefaultMaterial = _ImageRenderer.material;
            }

            if (!InternetChecker.Instance.HasInternet)
            {
                if (_ImageRenderer != null && _NoNetMaterial != null)
                {
                    // Grey only when offline and the item has a link that is not cached; items
                    // without a link keep the default material.
                    _ImageRenderer.material = !string.IsNullOrEmpty(Item.Link) && !CacheManager.Instance.IsResourceInCache(Item.Link) ?
                        _NoNetMaterial : _DefaultMaterial;
                }
            }
            else
            {
                _ImageRenderer.material = _DefaultMaterial;
            }
        }

        /// <summary>
        /// Update Default and Branded Cloud gameobject
        /// based on configuration marked on 'Resources'
        /// for the current island.
        /// </summary>
        private void UpdateClouds()
        {
            // Both cloud transforms and the resources must be non-null, otherwise SetData throws
            // here before the image loads.
            _DefaultClouds.gameObject.SetActive(_IslandResources.ShowDefaultClouds);
            _BrandedClouds.gameObject.SetActive(_IslandResources.ShowBrandedClouds);
        }

        #region Focused Zoom animation

        private void UpdateZoomFactor()
        {
            Transform op = this.transform.parent;

            float distFromScrollerToIsland = Mathf.Abs(HubNavigatorStore.Instance.CurrentScrollProgress - ScrollPos);
            // 0.15 is the scroll distance at which the zoom reaches its minimum. Example: distance
            // 0.075 gives normalizedZoom 0.5 and scale Lerp(0.5, 1.12, 0.5) = 0.81.
            float normalizedZoom = distFromScrollerToIsland / 0.15f;
            // Lerp clamps its parameter, so islands farther than 0.15 stay at 0.5 and the centred
            // island peaks at 1.12.
            float zoomFactor = Mathf.Lerp(0.5f, 1.12f, 1.0f - normalizedZoom);

            Vector3 newScale = new Vector3(zoomFactor, zoomFactor, 1.0f);
            op.localScale = newScale;
        }

        #endregion

        #region IFluxStoreObserver

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is MKHubFocusInIsland)
            {
                HubIslandRenderer newFocusedIsland = ((MKHubFocusInIsland)refreshEvent).FocusedIsland;
                if (newFocusedIsland == this)
                {
                    _Focused = true;
                    OnIslandFocused();
                }
                else
                {
                    // Only the island that was focused pauses its loop, so other islands are not
                    // touched on every focus change.
                    if (_Focused)
                    {
                        _Focused = false;
                        OnIslandLostFocus();
                    }
                }
            }
            else if (refreshEvent is MKHubCameraIntroFinished)
            {
                // Covers islands that registered after the focus event went out, or whose focus
                // was deferred until the intro ended.
                if (HubNavigatorStore.Instance.FocusedIsland == this)
                {
                    _Focused = true;
                    OnIslandFocused();
                }
            }
        }

        private void OnIslandLostFocus()
        {
            _FocusedAnimationLoop.tween.Pause();
            _Animator.SetFloat("Speed", _AnimationSpeedUnfocused);
        }

        private void OnIslandFocused()
        {
            _FocusedAnimationLoop.tween.Play();
            // Restart rewinds the focus tween so it replays from the start on each new focus.
            _FocusedAnimation.tween.Restart(true);
            _FocusedAnimation.tween.Play();
            _Animator.SetFloat("Speed", _AnimationSpeedFocused);
        }

        #endregion

        public void OnIslandClicked()
        {
            // The first click only scrolls to the island; a second click on the already focused
            // island opens its content.
            if (HubNavigatorStore.Instance.FocusedIsland != this)
            {
                // Navigate to island
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubNavigateToIsland()
                {
                    TargetIsland = this
                });

                return;
            }
            // Enter island
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenContent()
            {
                Item = Item
            });
        }
    }

}

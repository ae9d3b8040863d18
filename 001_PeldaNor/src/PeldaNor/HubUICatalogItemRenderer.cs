/*
 * Renders one recycled scroller cell for a catalog item. It resets the cell's animators, marks new
 * content and wires the click to dispatch an open-content event. It then loads the thumbnail,
 * passes video items to the download renderer and swaps the thumbnail material while offline.
 * Thumbnail loads are throttled by a static flag shared by all cells. The first cell rendered in a
 * frame loads at once, later ones set a pending flag and retry in their Update, and LateUpdate
 * clears the shared flag for the next frame. Disabling a cell cancels its image load.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;


namespace PeldaNor
{
    public class HubUICatalogItemRenderer : EnhancedScrollerCellView
    {
        [SerializeField] RawImage _Thumbnail;
        [SerializeField] Button _Button;
        [SerializeField] Animator _Animator;
        [SerializeField] Animator _NewBorderAnimator;
        [SerializeField] Material _NoNetMaterial;

        public ICatalogItem Item { get; private set; }

        [SerializeField] private HubUICatalogItemDownloadRenderer _DownloadRenderer;

        //avoid sequential clicks from the user               
        float _WaitBeforeAcknowledgeClick = 0.25f;
        string _DownloadUrl = string.Empty;
        bool _WaitingToLoadImage;
        /// <summary>
        /// Shared by every instance: set by whichever cell starts a load in RenderCatalogItem, and
        /// reset by each cell's LateUpdate.
        /// </summary>
        static bool LOAD_IMAGE_REQUESTED_THIS_FRAME;
        /// <summary>
        /// Fixed cell length that the scroller delegate returns for every data index.
        /// </summary>
        public static readonly float CellSize = 286;

        void OnDisable()
        {
            if (Item != null && !string.IsNullOrEmpty(Item.ImageURL))
            {
                // Cancels the load for the URL this cell last showed, since the cell may next be
                // rendered with a different item.
                ImageHelper.CancelLoadImage(Item.ImageURL);
            }
        }

        void Update()
        {            
            // A deferred cell loads in the first frame in which no cell has claimed the shared
            // flag; this path does not set the flag itself.
            if (!LOAD_IMAGE_REQUESTED_THIS_FRAME && _WaitingToLoadImage)
            {               
                _WaitingToLoadImage = false;
                LoadImage();
            }
        }

        void LateUpdate()
        {
            LOAD_IMAGE_REQUESTED_THIS_FRAME = false;
        }

        public void RenderCatalogItem(ICatalogItem item)
        {            
            _WaitingToLoadImage = false;

            //trigger the animations to enable the cell with any status previously left(recycled node from EnhancedScroller)
            _Animator.SetBool("visible", true);
            _Animator.SetBool("click", false);



            Item = item;
                       
            var isNew = FluxBaseMonoBehaviourStore<CatalogStore>.Instance.IsItemNewContent(item.ID);
            _NewBorderAnimator.SetBool("New", isNew);

            _Button.onClick.RemoveAllListeners();
            _Button.onClick.AddListener(() =>
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenContent { Item = Item });
            });

            // Only a null URL skips loading, and it clears the texture left from the cell's
            // previous item; an empty URL still goes to LoadImage.
            if (item.ImageURL != null)
            {
                //avoid shocking multhreaded IO
                //can be called multipled times for a given node(!!!)
                if (!LOAD_IMAGE_REQUESTED_THIS_FRAME)
                {
                    _WaitingToLoadImage = false;
                    LOAD_IMAGE_REQUESTED_THIS_FRAME = true;
                    LoadImage();
                }
                else
                {
                    _WaitingToLoadImage = true;
                }
            } else
            {
                _Thumbnail.texture = null;
            }


            if (_DownloadRenderer != null)
            {
                //fix to avoid sequence of Awake,OnEnable,RenderCatalogItem,Start?,Update,LateUpdate
                //ensure the download renderer will only get updated when the scopoe of the initialization is already completed <- idea streamline efforts in view setup
                if (item is CatalogVideo)
                    _DownloadUrl = ((CatalogVideo)item).DownloadURL;

                if (!string.IsNullOrEmpty(_DownloadUrl))
                {
                    _DownloadRenderer.RenderCatalogItemBackgroundDownload(item);
                }
                else
                {
                    _DownloadRenderer.HideDownloadBadge();
                }
            }

            InvalidateMaterial();
        }

        void LoadImage()
        {            
            ImageHelper.LoadImage(gameObject, Item.ImageURL, null, SetTexture, () => { }, true);
        }

        void SetTexture(Texture2D texture)
        {
            _Thumbnail.texture = texture;
            // Crops to a centred square. For a 400x300 texture, dif is 100, rect.x = 100/400/2 =
            // 0.125 and width = 0.75, showing the middle 300 px. For a 300x400 texture, x is about
            // -0.167 and width about 1.333.
            float dif = texture.width - texture.height;
            var rect = _Thumbnail.uvRect;
            rect.x = dif / texture.width / 2;
            rect.width = 1 - rect.x * 2;
            _Thumbnail.uvRect = rect;
        }

        void InvalidateMaterial()
        {

            // While offline only video items are touched: a cached video gets the no-net material
            // and an uncached one gets none.
            if (!UnitySingleton<InternetChecker>.Instance.HasInternet)
            {
                if (Item is CatalogVideo)
                {
                    // Reads _DownloadUrl as set earlier in RenderCatalogItem, which is why
                    // InvalidateMaterial runs at the end of it.
                    var isVideoCached = !string.IsNullOrEmpty(_DownloadUrl) && PeldaNor.Cache.CacheManager.Instance.IsResourceInCache(_DownloadUrl);
                    _Thumbnail.material = isVideoCached ? _NoNetMaterial : null;
                }
            }
            else
            {
                _Thumbnail.material = null;
            }
        }
    }
}

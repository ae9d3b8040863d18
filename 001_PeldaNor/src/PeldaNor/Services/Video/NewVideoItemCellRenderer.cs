/*
 * A thumbnail cell for one catalog video, used by FluxBaseRenderer. SetData binds the cell to a
 * video and its channel, loads the thumbnail, and reads the saved seek progress into a fill bar.
 * It also connects the play button and the download button. Thumbnail loads are spread out at one
 * request per frame across all cells of this class: the static flag is set when a load starts and
 * cleared in LateUpdate, and Update picks up deferred loads. The cell observes VideoStore and
 * re-reads progress after the player closes. It also re-reads progress after the cell has been
 * disabled.
 */
using FluxUnity;
using PeldaNor;
using PeldaNor.Cache;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNor.Services.Video
{
    public class NewVideoItemCellRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private RawImage m_Icon;
        [SerializeField]
        private Button m_Button;
        private float m_WaitBeforeAcknowledgeClick = 0.25f;

        [Header("Download Video")]
        [Space()]
        [SerializeField]
        private Button _DownloadButton;

        [SerializeField]
        private Image _DownloadFilledStatus;

        [SerializeField]
        private Animator m_Animator;

        [SerializeField]
        private Image m_ProgressSlider;

        [SerializeField]
        private AudioSource m_AudioSource;

        [SerializeField]
        private AudioClip m_AudioClip;

        /// <summary>
        /// Shared by every instance of this class. It is set when one cell starts a thumbnail load
        /// this frame and reset in LateUpdate, so any other cell asking in the same frame defers to
        /// its next Update.
        /// </summary>
        private static bool s_LoadImageRequestedThisFrame = false;
        /// <summary>
        /// When set, this cell's Update starts the thumbnail load in the first frame where no other
        /// cell of this class has already claimed the slot.
        /// </summary>
        private bool m_WaitingToLoadImage = false;

        private bool m_IsSelected = false;

        private int _VideoIndex;

        public const float SIZE = 200f;

        private bool _Unregistered;

        public CatalogVideo Item
        {
            get;
            private set;
        }

        public CatalogContainer Channel
        {
            get;
            private set;
        }

        private bool InternetAvailable { get { return UnitySingleton<InternetChecker>.Instance.HasInternet; } }

        private void Start()
        {
            VideoStore.Instance.RegisterObserver(this);
        }

        private void OnDestroy()
        {
            if (!_Unregistered && VideoStore.InstanceExists)
            {
                VideoStore.Instance.UnregisterObserver(this);
            }

            _Unregistered = true;
        }


        /// <summary>
        /// The first VideoPlayerClosedEvent after PlayVideo cleared _GetLastProgress re-arms the
        /// progress refresh by clearing _isActive. Any later close events are ignored until another
        /// video is opened from a cell.
        /// </summary>
        public override void Refresh(IFluxEvent transition)
        {
            if (transition is VideoPlayerClosedEvent && !_GetLastProgress)
            {
                _GetLastProgress = true;
                _isActive = false;
            }
        }

        /// <summary>
        /// Set by Refresh on a player close and cleared by PlayVideo, so each opened video allows
        /// one re-arm.
        /// </summary>
        private bool _GetLastProgress;
        /// <summary>
        /// While true, Update starts no further SetProgressVideo coroutines; only Refresh clears
        /// it.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Set in OnDisable and cleared once SetProgressVideo has applied the value. Together with
        /// _isActive, it makes progress refresh only after a disable has occurred.
        /// </summary>
        private bool _SetProgress;

        /// <summary>
        /// Waits until the cell is active in the hierarchy, because coroutines on an inactive
        /// object stop. It then copies the stored SeekTime into the fill bar. Unity clamps
        /// fillAmount to the 0–1 range.
        /// </summary>
        private IEnumerator SetProgressVideo()
        {
            yield return new WaitUntil(() => gameObject.activeInHierarchy);
           float progress = VideoStore.Instance.Database.GetProgress(Item.ID.ToString()).SeekTime;
           m_ProgressSlider.fillAmount = progress;
            _SetProgress = false;
        }

        /// <summary>
        /// The image-load flags are reset first, so a cell reused for another video does not keep a
        /// pending load for the previous one.
        /// </summary>
        public void SetData(CatalogVideo item, CatalogContainer channel, int index)
        {
            m_WaitingToLoadImage = false;
            Item = item;
            Channel = channel;
            _VideoIndex = index;

            if (item.ImageURL != null)
            {
                if (!s_LoadImageRequestedThisFrame)
                {
                    m_WaitingToLoadImage = false;
                    s_LoadImageRequestedThisFrame = true;
                    LoadImage();
                }
                else
                {
                    m_WaitingToLoadImage = true;
                }
            }
            else
            {
                this.LogWarning("Image url is null for item " + item);
                m_Icon.texture = null;
            }

            // The listeners are removed first because SetData runs again each time the cell is
            // rebound. Without this, one click would fire once for every earlier binding.
            m_Button.onClick.RemoveAllListeners();
            m_Button.onClick.AddListener(delegate
            {
                m_Animator.SetBool("click", true);
                m_AudioSource.PlayOneShot(m_AudioClip, 1f);
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new ChildReachedCatalogItemProgress(Item.ID.ToString(), CatalogItemProgress.State.Opened));
                // The 0.5 s delay gives the click animation and sound time to play before the open
                // action is dispatched.
                StartCoroutine(PlayVideo(0.5f));
            }
           );

            // The download fill shows full when the file is already cached and empty otherwise;
            // UpdateProgress moves it during a download.
            if(CacheManager.Instance.IsResourceInCache(item.DownloadURL))
            {
                _DownloadFilledStatus.fillAmount = 1;
            }
            else
            {
                _DownloadFilledStatus.fillAmount = 0;
            }

            _DownloadButton.onClick.RemoveAllListeners();
            _DownloadButton.onClick.AddListener(delegate
            {
                // A press does nothing when offline or when the file is cached, so a second press
                // on a finished download starts no new one.
                if (InternetAvailable && !CacheManager.Instance.IsResourceInCache(item.DownloadURL))
                {
                    DownloadManager.DownloadCatalogItem(item, () =>
                    {
                        FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKDownloadChange() { State = MKDownloadChange.DownloadState.Finish, ItemName = item.EnglishTitle });
                        Debug.LogError("Download Complete");
                    },
                    () => {
                        FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKDownloadChange() { State = MKDownloadChange.DownloadState.Cancel, ItemName = item.EnglishTitle});
                        Debug.LogError("Download failed");
                    },
                    (progress) =>
                    {
                        Debug.LogError(progress);
                        UpdateProgress(progress);
                    });
                }
            }
            );

            // The saved seek time is read directly into the progress fill on every bind.
            float progress = VideoStore.Instance.Database.GetProgress(Item.ID.ToString()).SeekTime;
            m_ProgressSlider.fillAmount = progress;
            m_Animator.SetBool("visible", true);
            m_Animator.SetBool("move", false);
        }
        private void UpdateProgress(float progress)
        {
            _DownloadFilledStatus.fillAmount = progress;
        }

        /// <summary>
        /// SelectedChannel is set before the open action is dispatched, so handlers of that action
        /// see this cell's channel. Clearing _GetLastProgress allows the next player close to
        /// refresh progress.
        /// </summary>
        private IEnumerator PlayVideo(float delay)
        {
            yield return new WaitForSeconds(delay);
            VideoStore.Instance.SelectedChannel = Channel;
            _GetLastProgress = false;
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new OpenSelectedVideoAction() { Item = this.Item, DataIndex = _VideoIndex});
        }

        public void Clear()
        {
            m_Animator.SetBool("visible", false);
            m_Animator.SetBool("click", false);
        }

        private void LoadImage()
        {
            ImageHelper.LoadImage(
                gameObject,
                Item.ImageURL,
                null,
                SetTexture,
                () => { },
                true
             );
        }

        /// <summary>
        /// Cancels the in-flight thumbnail request by URL and arms the progress refresh for when
        /// the cell is shown again.
        /// </summary>
        private void OnDisable()
        {
            _SetProgress = true;
            if (Item != null && !string.IsNullOrEmpty(Item.ImageURL))
            {
                ImageHelper.CancelLoadImage(Item.ImageURL);
            }
        }

        /// <summary>
        /// Update runs before LateUpdate in the same frame, so a deferred load here only proceeds
        /// if no cell has claimed the static slot yet this frame.
        /// </summary>
        private void Update()
        {
            if (!_isActive && gameObject.activeInHierarchy && _SetProgress)
            {
                StartCoroutine(SetProgressVideo());
                _isActive = true;
            }

            if (!s_LoadImageRequestedThisFrame && m_WaitingToLoadImage)
            {
                m_WaitingToLoadImage = false;
                LoadImage();
            }
        }

        private void LateUpdate()
        {
            s_LoadImageRequestedThisFrame = false;
        }

        /// <summary>
        /// Crops a wider-than-tall texture to a centred square by trimming equal margins in UV
        /// space. For a 400×200 texture, d = 200, x = 200/400/2 = 0.25 and width = 1 − 0.5 = 0.5,
        /// so the middle 200 pixels are shown. For a taller texture, d is negative.
        /// </summary>
        private void SetTexture(Texture2D texture)
        {
            m_Icon.texture = texture;
            float d = (texture.width - texture.height);
            var uvRect = m_Icon.uvRect;
            uvRect.x = (d / texture.width) / 2f;
            uvRect.width = 1f - uvRect.x * 2f;
            m_Icon.uvRect = uvRect;
        }
    }
}

/*
 * Drives the video section's menus and player controls from store events. In CATALOG mode it
 * builds a button per category and fills channel and video cells when one is picked. It also hides
 * the menus while a video plays and brings them back with timed animations when the player closes.
 * In SERVICE mode it simply hides the channel and item panels. Surface events choose the flat or
 * sphere target. A ready event shows the timeline and controls, forwards readiness to the seek bar
 * when the bar is not yet marked ready, and briefly shows the 2D controls.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;
using Cynero.MK.Planet;

namespace PeldaNor.Services.Video
{
    public class VideoUIRenderer : FluxBaseRenderer
    {
        [SerializeField]
        VideoChannelsRenderer m_ChannelsRenderer;

        [SerializeField]
        VideoItemsRenderer m_ItemsRenderer;

        [SerializeField]
        Animator m_ChannelsAnimator;

        [SerializeField]
        Animator m_ItemsAnimator;

        [SerializeField]
        Animator m_Video2DAnimator;

        [SerializeField]
        GameObject m_ChannelsContainer;

        [SerializeField]
        GameObject m_ItemsContainer;

        [SerializeField]
        GameObject m_CloseButton;

        [SerializeField]
        GameObject m_VideoPlayerUI;

        [SerializeField]
        GameObject m_TimelineContainer;

        [SerializeField]
        GameObject m_ControlsContainer;

        [SerializeField]
        GameObject m_Video2DTarget;

        [SerializeField]
        GameObject m_Video3DTarget;

        [SerializeField]
        GameObject _MainMenu;

        [SerializeField]
        Animator _MainMenuAnimator;

        [SerializeField]
        GameObject _MainMenuBackButton;

        [Space]
        [Header("Phone Prefabs")]
        [SerializeField]
        GameObject _ChannelPrefab;

        [SerializeField]
        GameObject _VideoPrefab;

        [SerializeField]
        Transform _ChannelContainer;

        [SerializeField]
        Animator _TransitionAnimator;

        [Space]

        [SerializeField]
        GameObject _CategoriesPrefab;

        [SerializeField]
        Transform _CategoriesParent;

        /// <summary>
        /// Seconds between menu animation steps; also the wait before the menus reappear after the
        /// player closes.
        /// </summary>
        private const float CHANNELS_WAIT_TIME = 1;
        /// <summary>
        /// Animator bool that hides a panel while true; the code sets it to false to reveal panels.
        /// </summary>
        private const string HIDE_ANIM = "Hidden";

        private VideoServiceContext _Context;

        /// <summary>
        /// Copied from the store on the initialized event; every later event branches on it.
        /// </summary>
        private VideoOpeningContext m_VideoOpeningContext;

        #region FluxBaseRenderer
        private bool _Unregistered;

        private void Start()
        {
            FluxBaseMonoBehaviourStore<VideoStore>.Instance.RegisterObserver(this);
        }

        private void OnDestroy()
        {
            if (!_Unregistered && FluxBaseMonoBehaviourStore<VideoStore>.InstanceExists)
            {
                FluxBaseMonoBehaviourStore<VideoStore>.Instance.UnregisterObserver(this);
            }
            _Unregistered = true;
        }

        public override void Refresh(IFluxEvent transition)
        {

            // manages initial context show
            if (transition is VideoStoreInitializedEvent)
            {
                m_VideoOpeningContext = FluxBaseMonoBehaviourStore<VideoStore>.Instance.CurrentContext;

                if (m_VideoOpeningContext == VideoOpeningContext.CATALOG)
                {
                    // The context is kept for DoInitialAnimation, which reads the catalog's
                    // categories from it.
                    _Context = FluxBaseMonoBehaviourStore<VideoStore>.Instance.Context;
                    StartCoroutine(DoInitialAnimation());
                }
                else if (m_VideoOpeningContext == VideoOpeningContext.SERVICE)
                {
                    m_ChannelsContainer.gameObject.SetActive(false);
                    m_ItemsContainer.gameObject.SetActive(false);
                }
            }

            // when the playlist is sent, show video player
            else if (transition is VideoPlaylistReceivedEvent)
            {
                // In CATALOG mode the menu and its back button are hidden before playback, and the
                // timeline and controls stay off until the player reports ready.
                if (m_VideoOpeningContext == VideoOpeningContext.CATALOG)
                {
                    _MainMenuAnimator.enabled = false;
                    _MainMenu.gameObject.SetActive(false);
                    _MainMenuBackButton.SetActive(false);

                    m_CloseButton.gameObject.SetActive(false);
                    m_TimelineContainer.SetActive(false);
                    m_ControlsContainer.SetActive(false);
                }

                m_VideoPlayerUI.gameObject.SetActive(true);

                // Player_ON false keeps the 2D overlay hidden until a prepared or ready event
                // turns it on.
                m_Video2DAnimator.SetBool("Player_ON", false);

                // The screen is kept awake while the player is up.
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }

            //when the player is closed do the export process to catalog
            else if (transition is VideoPlayerClosedEvent)
            {

                if (m_VideoOpeningContext == VideoOpeningContext.CATALOG)
                {
                    // The menu comes back through DoShowAnimation after a one-second delay, while
                    // the player UI is hidden at once.
                    StartCoroutine(DoShowAnimation(CHANNELS_WAIT_TIME));

                    _MainMenuAnimator.enabled = true;
                    _MainMenuBackButton.SetActive(true);

                    m_VideoPlayerUI.gameObject.SetActive(false);
                    m_TimelineContainer.SetActive(false);
                    m_ControlsContainer.SetActive(false);
                    m_Video2DAnimator.SetBool("Player_ON", false);
                }

            }
            else if (transition is VideoPlayerPreparedEvent)
            {

                var evt = transition as VideoPlayerPreparedEvent;
                var type = evt.Surface;

                // A sphere surface shows the 3D target and removes the whole menu; a plane shows
                // the 2D target beside the menu and turns the 2D overlay on.
                if (type == VideoSurface.SPHERE)
                {
                    m_Video2DTarget.gameObject.SetActive(false);
                    m_Video3DTarget.gameObject.SetActive(true);
                    _MainMenuAnimator.enabled = false;
                    _MainMenu.gameObject.SetActive(false);
                    _MainMenuBackButton.SetActive(false);

                    m_Video2DAnimator.SetBool("Player_ON", false);
                }
                else if (type == VideoSurface.PLANE)
                {
                    m_Video2DTarget.gameObject.SetActive(true);
                    // The 3D target is optional for planes; a missing reference is skipped.
                    if(m_Video3DTarget != null)
                        m_Video3DTarget.gameObject.SetActive(false);

                    _MainMenu.SetActive(true);
                    m_Video2DAnimator.SetBool("Player_ON", true);

                }

            }
            else if (transition is VideoPlayerReadyEvent)
            {
                m_TimelineContainer.SetActive(true);
                m_ControlsContainer.SetActive(true);

                // The ready event is passed on directly when the seek bar has not marked itself
                // ready, so it still receives the controller and seek position.
                if (!m_TimelineContainer.GetComponentInChildren<VideoSeekBarRenderer>().GetVideoIsReady())
                {
                    m_TimelineContainer.GetComponentInChildren<VideoSeekBarRenderer>().ForceRefreshPlayerReady(transition as VideoPlayerReadyEvent);
                }

                // HideControls shows the 2D overlay and hides it again after 1.5 s.
                StartCoroutine(HideControls());
            }
        }

        private IEnumerator HideControls()
        {
            m_Video2DAnimator.SetBool("Player_ON", true);
            yield return new WaitForSeconds(1.5f);
            m_Video2DAnimator.SetBool("Player_ON", false);
        }

        private IEnumerator DoInitialAnimation()
        {

            // Each catalog category becomes one button cell; a null category still produces a
            // blank cell with no click handler.
            foreach (var videoCategory in _Context.VideoCatalog.Catalog)
            {
                //categories
                {
                    GameObject channel = Instantiate(_CategoriesPrefab, _CategoriesParent);

                    RawImage target = channel.GetComponentInChildren<RawImage>();
                    TextMeshProUGUI channelName = channel.GetComponentInChildren<TextMeshProUGUI>();

                    if (videoCategory != null)
                    {
                        channel.name = videoCategory.EnglishTitle;
                        // The render texture is looked up by English title, falling back to the
                        // plain title when the English one is null. The label prefers the plain
                        // title unless it is empty.
                        var title = videoCategory.EnglishTitle ?? videoCategory.Title;
                        target.texture = FluxBaseMonoBehaviourStore<VideoStore>.Instance.VideoCategories.VideoCategories.Find(x => x.Name == title).RenderTexture;
                        channelName.text = videoCategory.Title != string.Empty ? videoCategory.Title : videoCategory.EnglishTitle;
                        // Clicking a category builds its channels and videos through
                        // SelectChannel.
                        channel.GetComponentInChildren<Button>().onClick.AddListener(() =>
                        {
                            SelectChannel(videoCategory);
                        });
                    }
                }

            }

            // Once every cell exists and the wait has elapsed, the menu is enabled and the items
            // panel is revealed.
            yield return new WaitForSeconds(CHANNELS_WAIT_TIME);
            _MainMenuAnimator.enabled = true;
            _MainMenu.gameObject.SetActive(true);
            m_ItemsAnimator.SetBool(HIDE_ANIM, false);
        }

        private void SelectChannel(CatalogContainer data)
        {
            
            // Every child of the category is treated as a channel and every child of a channel as
            // a video. Each channel gets a row cell whose Content holds its video cells.
            foreach (CatalogContainer channelData in data.CatalogItems)
            {
                var channel = Instantiate(_ChannelPrefab, _ChannelContainer);

                var container = channelData;
                var containerName = channelData.EnglishTitle != string.Empty ? channelData.EnglishTitle : channelData.Title;

                channel.GetComponent<NewVideoChannelCellRenderer>().SetData(channelData);

                // Position of the video within its channel, starting at 0, passed to the video
                // cell along with its data.
                int videoIndex = 0;

                foreach(CatalogVideo videoData in channelData.CatalogItems)
                {
                    var video = Instantiate(_VideoPrefab, channel.GetComponent<NewVideoChannelCellRenderer>().Content);
                    video.GetComponent<NewVideoItemCellRenderer>().SetData(videoData, container, videoIndex);
                    videoIndex++;
                }

            }

            // Triggers the area change animation once all cells are in place.
            _TransitionAnimator.SetTrigger("AreaChange");
        }

        /// <summary>
        /// Called with CHANNELS_WAIT_TIME after a close, so channels are revealed one second in and
        /// items three seconds in.
        /// </summary>
        private IEnumerator DoShowAnimation(float delay = 0)
        {
            yield return new WaitForSeconds(delay);

            _MainMenuAnimator.enabled = true;
            _MainMenu.gameObject.SetActive(true);

            m_ChannelsAnimator.SetBool(HIDE_ANIM, false);

            yield return new WaitForSeconds(CHANNELS_WAIT_TIME);

            yield return new WaitForSeconds(CHANNELS_WAIT_TIME);

            m_ItemsAnimator.SetBool(HIDE_ANIM, false);

            yield return new WaitForSeconds(CHANNELS_WAIT_TIME);
        }

        public void BackToCategories()
        {

            // Destroys the channel cells made by SelectChannel, so picking another category starts
            // from an empty list.
            foreach (var tableCell in _ChannelContainer.GetComponentsInChildren<NewVideoChannelCellRenderer>())
            {
                Destroy(tableCell.gameObject);
            }

        }

        #endregion
    }
}

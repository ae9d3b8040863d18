/*
 * Plays a playlist of videos through MediaPlayerCtrl and reports watching through Flux actions. A
 * playlist event from VideoStore sets the list and start index, sets up DRM per platform and runs
 * PreparePlayer. PreparePlayer rewires the player callbacks, blanks the output and switches
 * between the plane and sphere surfaces with a zoom. LoadVideo then loads a cached file or the
 * stream URL. OnReady starts playback and tracking. OnEnd computes the watched fraction, may grant
 * a star reward, then advances or closes. OnVideoError skips ahead or closes. m_IsReady gates the
 * public controls until a video has reported ready.
 */
using FluxUnity;
using PeldaNor.Cache;
using PeldaNor.Utils;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.Services.Video
{
    public class VideoRenderer : FluxBaseRenderer
    {
        // Video Controls
        [SerializeField] MediaPlayerCtrl m_MediaController = null;
        [SerializeField] VideoWatchedDurationTracker m_VideoTracker = null;
        [SerializeField] VideoSeekBarRenderer m_SeekBarRenderer = null;

        [SerializeField] Texture2D m_ClearTexture = null;

        [SerializeField] GameObject m_Video2DTarget = null;
        [SerializeField] GameObject m_Video3DTarget = null;

        [SerializeField] MasterEffectsController m_MasterEffects = null;

        [SerializeField] MeshRenderer m_VideoMeshRenderer = null;
        [SerializeField] RawImage m_VideoRawImage = null;

        VideoStore m_Store;

        VideoPlayList m_CurrentPlayList;

        /// <summary>
        /// True from OnVideoReady until the next PreparePlayer or CloseVideo. The pause, resume and
        /// change controls do nothing while it is false.
        /// </summary>
        bool m_IsReady;

        public bool IsPlaying { get; private set; }

        int m_CurVideoIndex;
        /// <summary>
        /// Start index of the current playlist. HandleNextVideo compares against it to detect one
        /// full pass.
        /// </summary>
        int m_FirstVideoIndex;

        bool m_LocalServerRunning;

        /// <summary>
        /// Read from the player in OnVideoReady and used in OnVideoFinished as the divisor for the
        /// watched fraction.
        /// </summary>
        int m_CurrentVideoDuration;

        VideoSurface m_CurrentSurface;

        /// <summary>
        /// Fraction of the video that must be watched to earn the star reward.
        /// </summary>
        const float MIN_WATCH_TO_REWARD = .8f;

        private VideoItem CurrentVideo
        {
            // Indexes without a bounds check, so it requires a playlist and an index kept in range
            // by the increment and decrement helpers.
            get { return m_CurrentPlayList.Videos[m_CurVideoIndex]; }
        }

        private bool PlayListContainsDrmVideos
        {
            get
            {
                return m_CurrentPlayList != null && m_CurrentPlayList.Videos.Any(item => item.IsDRMProtected);
            }
        }

        private VideoProgress CurrentVideoProgress
        {
            get
            {
                // Builds a new snapshot on each read from the seek bar value and the tracker's
                // watched time.
                return new VideoProgress(CurrentVideo.Id)
                {
                    SeekTime = m_SeekBarRenderer.GetSliderValue,
                    WatchedTime = m_VideoTracker.TotalDurationinMills
                };
            }
        }

        private bool InternetAvailable
        {
            get { return UnitySingleton<InternetChecker>.Instance.HasInternet; }
        }

        void Start()
        {
            // Cached here because Update, LoadVideo and CloseVideo read the store's context.
            m_Store = FluxBaseMonoBehaviourStore<VideoStore>.Instance;

            // Defaults to watching 2D films
            m_CurrentSurface = VideoSurface.PLANE;
            // Playback starts on the flat target. PreparePlayer switches the target when a 360
            // video comes up.
            m_MediaController.m_TargetMaterial = new GameObject[1] { m_Video2DTarget };

            FluxBaseMonoBehaviourStore<VideoStore>.Instance.RegisterObserver(this);
        }

        bool _Unregistered;
        void OnDestroy()
        {
            if (!_Unregistered && FluxBaseMonoBehaviourStore<VideoStore>.InstanceExists)
            {
                FluxBaseMonoBehaviourStore<VideoStore>.Instance.UnregisterObserver(this);
            }
            _Unregistered = true;
        }

        void Update()
        {
            // On Android the back key, reported as Escape, closes the player. This only happens in
            // the SERVICE context while a video is playing.
            if (Application.platform == RuntimePlatform.Android && m_Store.CurrentContext == VideoOpeningContext.SERVICE && Input.GetKeyUp(KeyCode.Escape) && IsPlaying)
            {
                CloseVideo();
            }
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is VideoPlaylistReceivedEvent)
            {
                var e = (VideoPlaylistReceivedEvent)transition;

                OnPlaylistReceived(e.PlayList, e.StartIndex);
            }
        }

        private void OnPlaylistReceived(VideoPlayList playlist, int startIndex = 0)
        {
            m_LocalServerRunning = false;
            m_CurrentPlayList = playlist;

            // Both indexes start equal. Advancing away from the start index and back to it marks a
            // full pass.
            m_CurVideoIndex = startIndex;
            m_FirstVideoIndex = startIndex;

            // DRM setup depends on the platform: iOS calls StartVideoDRMLocalServer, and Android
            // registers a client certificate with the native player.
            if (PlayListContainsDrmVideos)
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.IPhonePlayer:
                        StartVideoDRMLocalServer();
                        break;
                    case RuntimePlatform.Android:
                        SetHTTPSClientCertificate("client.p12", "<P12_PASSWORD>");
                        break;
                }
            }

            StartCoroutine(PreparePlayer());
        }

        /// <summary>
        /// Callbacks are set to null before they are added, so handlers don't pile up when this
        /// runs again for each video or after an error.
        /// </summary>
        private IEnumerator PreparePlayer()
        {
            m_IsReady = false;
            m_MediaController.enabled = true;

            m_MediaController.OnEnd = null;
            m_MediaController.OnReady = null;
            m_MediaController.OnVideoError = null;

            m_MediaController.OnEnd += OnVideoFinished;
            m_MediaController.OnReady += OnVideoReady;
            m_MediaController.OnVideoError += OnVideoError;

            // Both outputs are blanked so the previous video's last frame isn't shown while the
            // next one loads.
            m_VideoMeshRenderer.sharedMaterials[0].mainTexture = m_ClearTexture;
            m_VideoRawImage.texture = m_ClearTexture;

            // A 360 video zooms in over about 2 s, then loads and moves to the sphere target. This
            // happens even if the surface is already the sphere.
            if (CurrentVideo.IsVideo360)
            {
                yield return StartCoroutine(ZoomInVideo3D());
                yield return StartCoroutine(LoadVideo());

                m_CurrentSurface = VideoSurface.SPHERE;
                // The target is switched after LoadVideo finishes, so the load request goes out
                // while the old target is still set.
                m_MediaController.m_TargetMaterial = new GameObject[1] { m_Video3DTarget };

                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new VideoPreparePlayerAction { Surface = m_CurrentSurface });
            }
            else if(!CurrentVideo.IsVideo360 && m_CurrentSurface == VideoSurface.SPHERE)
            {
                yield return StartCoroutine(ZoomOutVideo3D());
                yield return StartCoroutine(LoadVideo());

                m_CurrentSurface = VideoSurface.PLANE;
                m_MediaController.m_TargetMaterial = new GameObject[1] { m_Video2DTarget };

                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new VideoPreparePlayerAction {Surface = VideoSurface.PLANE });
            }
            else
            {
                // A flat video following a flat one needs no transition. Here the surface action
                // is dispatched before loading.
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new VideoPreparePlayerAction {Surface = m_CurrentSurface});
                yield return StartCoroutine(LoadVideo());
            }
        }

        /// <summary>
        /// Order matters here. Tracking stops before the watched seconds are read for the close
        /// action. Callbacks are cleared so late player events don't reach this renderer. Progress
        /// is saved last, while CurrentVideo still points at the closed video.
        /// </summary>
        public void CloseVideo()
        {
            m_MediaController.Stop();
            m_MediaController.UnLoad();

            m_VideoTracker.StopTracking();

            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new CloseVideoPlayerAction
            {
                VideoId = CurrentVideo.Id,
                Watched = m_VideoTracker.TotalDurationInSeconds
            });

            StopVideoDRMLocalServer();
            
            m_MediaController.OnEnd = null;
            m_MediaController.OnReady = null;
            m_MediaController.OnVideoError = null;

            m_MediaController.enabled = false;
            IsPlaying = false;
            m_IsReady = false;

            // Leaving the sphere plays the 2 s zoom-out back to the flat view.
            if(m_CurrentSurface == VideoSurface.SPHERE)
                StartCoroutine(ZoomOutVideo3D());

            if(m_Store.CurrentContext == VideoOpeningContext.SERVICE)
                SaveVideoProgress();
        }

        /// <summary>
        /// Counts the timer down from 2 s using frame deltas, so Interpolation runs from 1 to 0. At
        /// 0.5 s it is 0.75. The last frame can land slightly below 0.
        /// </summary>
        private IEnumerator ZoomOutVideo3D()
        {
            var totalDuration = 2f;
            var timer = totalDuration;
            while(timer > 0)
            {
                timer -= Time.deltaTime;
                var interpolation = timer / totalDuration;

                m_MasterEffects.Interpolation = interpolation;

                yield return null;
            }

        }

        /// <summary>
        /// The mirror of the zoom-out. Interpolation rises from near 0 until the timer passes 2 s,
        /// so its final value can be slightly above 1.
        /// </summary>
        private IEnumerator ZoomInVideo3D()
        {
            var totalDuration = 2f;
            var timer = 0.001f;

            while(timer <= totalDuration)
            {
                timer += Time.deltaTime;
                var interpolation = timer / totalDuration;

                m_MasterEffects.Interpolation = interpolation;

                yield return null;
            }
        }

        private void OnVideoFinished()
        {
            m_VideoTracker.StopTracking();

            float percentageWatchedToBeRewarded = 0f;
            // If store is open watching service videos
            if (FluxBaseMonoBehaviourStore<VideoStore>.Instance.CurrentContext == VideoOpeningContext.SERVICE)
            {
                // In the SERVICE context, earlier stored watch time is added to this session's.
                // For example, 30000 stored plus 50000 now over a duration of 100000 gives 0.8,
                // which meets the reward threshold. The result is clamped to 1.
                percentageWatchedToBeRewarded = Mathf.Clamp01((float)(FluxBaseMonoBehaviourStore<VideoStore>.Instance.Database.GetProgress(CurrentVideo.Id).WatchedTime + m_VideoTracker.TotalDurationinMills) / (float)m_CurrentVideoDuration);

                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new VideoFinishAction
                {
                    VideoId = CurrentVideo.Id,
                    TotalWatched = percentageWatchedToBeRewarded,
                    Watched = m_VideoTracker.TotalDurationInSeconds
                });
            }
            else
            {
                // Outside the SERVICE context, only this session's watch time counts.
                percentageWatchedToBeRewarded = Mathf.Clamp01((float)m_VideoTracker.TotalDurationinMills / (float)m_CurrentVideoDuration);
            }

            if (CurrentVideo.HasStarReward && percentageWatchedToBeRewarded >= MIN_WATCH_TO_REWARD)
            {
                // The reward flow receives HandleNextVideo as its completion, so advancing waits
                // until the reward finishes.
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new VideoRewardAction
                {
                    OnComplete = HandleNextVideo
                });
            }
            else
            {
                HandleNextVideo();
            }
        }

        private void HandleNextVideo()
        {
            // Closes after one pass unless the playlist loops. With 3 videos starting at index 1,
            // finishing index 0 gives (0+1)%3 = 1, which equals the start, so the player closes.
            if((m_CurVideoIndex + 1) % m_CurrentPlayList.Videos.Count == m_FirstVideoIndex && !m_CurrentPlayList.Loop)
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new CloseVideoPlayerAction
                {
                    VideoId = CurrentVideo.Id,
                    Watched = m_VideoTracker.TotalDurationInSeconds
                });
            }
            else
            {
                ChangeVideo(true);
            }
        }

        private void OnVideoError(MediaPlayerCtrl.MEDIAPLAYER_ERROR errorcode, MediaPlayerCtrl.MEDIAPLAYER_ERROR errorcodeextra)
        {
            CrashlyticsThreadSafe.LogError("Failed to play video. Error Code: " + errorcode + "  Error Extra code " + errorcodeextra);

            // With more than one video the failed one is skipped by preparing the next. A
            // single-video list closes instead.
            if (m_CurrentPlayList.Videos.Count > 1)
            {
                IncrementPlayList();
                StartCoroutine(PreparePlayer());
            }
            else
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new CloseVideoPlayerAction
                {
                    VideoId = CurrentVideo.Id,
                    Watched = m_VideoTracker.TotalDurationInSeconds
                });
            }
        }

        private void OnVideoReady()
        {
            Debug.LogError("Started playing " + m_MediaController.m_strFileName);
            
            OverrideSpeaker();

            // The tracker is reset so watched time covers only this video.
            m_VideoTracker.ResetTracker();
            m_VideoTracker.StartTracking();
            m_MediaController.Play();

            Debug.LogError("3");

            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new VideoPlayerReadyAction
            {
                VideoId = CurrentVideo.Id,
                Controller = m_MediaController,
                FirstVideoIndex = m_FirstVideoIndex,
                CurrentPlaylist = m_CurrentPlayList,
                CurrentVideo = CurrentVideo,
                CurrentVideoIndex = m_CurVideoIndex
            });

            Debug.LogError("4");
            // The duration is read only after playback starts. m_IsReady is set last, so the
            // controls unlock once everything is in place.
            m_CurrentVideoDuration = m_MediaController.GetDuration();
            Debug.LogError("5");

            m_IsReady = true;
            IsPlaying = true;
        }

        private IEnumerator LoadVideo()
        {
            IsPlaying = false;

            // Waits one frame before choosing a source.
            yield return null;

            object cachedVideoPath;

            // Try "downloaded" media first
            var cached = UnitySingleton<CacheManager>.Instance.IsResourceInCache(
                CurrentVideo.Url.Replace("m3u8", "mp4"), out cachedVideoPath);

            // Streams when online and no usable cached file exists. For example, online with the
            // cached file present skips this branch and plays the file. Offline with the file
            // present plays it too.
            if (InternetAvailable && (!cached || cachedVideoPath == null || !File.Exists(cachedVideoPath.ToString())))
            {
              Debug.LogError("LOAD VIDEO:  " + CurrentVideo.Url);
              m_MediaController.Load(CurrentVideo.Url);
            }
            else
            {
                // When offline with no cached copy, or offline with the cached file missing, nothing
                // is loaded, so OnReady never fires and m_IsReady stays false.
                if (!InternetAvailable && !cached)
                    yield break;

                // When the cache reports an entry whose file is gone, nothing is loaded here.
                if (cachedVideoPath != null)
                {
                    string filePathWithProtocol = "file://" + cachedVideoPath;

                    if (File.Exists(cachedVideoPath.ToString()))
                    {
                      Debug.LogError("LOAD VIDEO:  " + cachedVideoPath);
                      m_MediaController.Load(filePathWithProtocol);
                    }
                }
            }

            // Only in the SERVICE context, and only when both names are set, the open is tracked
            // as "playlist/video". For example, playlist P and video V give "P/V".
            if (m_Store.CurrentContext == VideoOpeningContext.SERVICE && !string.IsNullOrEmpty(m_Store.Context.VideoList.PlayListName) && !string.IsNullOrEmpty(CurrentVideo.VideoName))
            {
                string channelWithSeparators = m_Store.Context.VideoList.PlayListName;
                string videoName = CurrentVideo.VideoName;

                string channelString = string.Empty;
                if (!string.IsNullOrEmpty(channelWithSeparators))
                {
                    channelString += channelWithSeparators;
                    if (!string.IsNullOrEmpty(videoName))
                    {
                        channelString += "/" + videoName;
                    }
                }

                if (!string.IsNullOrEmpty(channelString))
                {
                    FluxBaseMonoBehaviourStore<AnalyticsStore>.Instance.TrackVideoOpen(channelString, null);
                }
            }

        }

        private void IncrementPlayList()
        {
            m_CurVideoIndex++;

            // Wraps forward. In a 3-video list, index 2 moves to 0.
            if (m_CurVideoIndex >= m_CurrentPlayList.Videos.Count)
                m_CurVideoIndex = 0;
        }

        private void DecrementPlayList()
        {
            m_CurVideoIndex--;

            // Wraps backward. Index 0 moves to the last video.
            if (m_CurVideoIndex < 0)
                m_CurVideoIndex = m_CurrentPlayList.Videos.Count - 1;
        }

        private void OverrideSpeaker() { }

        private void SaveVideoProgress()
        {
            // Progress is persisted only for SERVICE playback, as a snapshot of the seek bar and
            // tracker.
            if (m_Store.CurrentContext == VideoOpeningContext.SERVICE)
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new SaveVideoProgressAction { Progress = CurrentVideoProgress });
        }

        #region Public Methods 

        public void OnPlayPauseClicked()
        {
            if (IsPlaying)
            {
                PausePlayer();
            }
            else
            {
                ResumePlayer();
            }
        }

        /// <summary>
        /// Pausing also stops the tracker, so paused time isn't counted as watched.
        /// </summary>
        public void PausePlayer()
        {
            if (!m_IsReady)
                return;

            if (IsPlaying)
            {
                IsPlaying = false;
                m_MediaController.Pause();

                m_VideoTracker.StopTracking();
            }
        }

        /// <summary>
        /// Resuming restarts the tracker together with playback. Before the first ready event it
        /// does nothing.
        /// </summary>
        public void ResumePlayer()
        {
            if (!m_IsReady)
                return;

            if (!IsPlaying)
            {
                m_MediaController.Play();
                m_VideoTracker.StartTracking();

                IsPlaying = true;
            }
        }

        public void ChangeVideo(bool forward)
        {
            if (!m_IsReady)
                return;

            // The current video is unloaded and its progress saved before the index moves, so the
            // save goes to the video being left.
            m_MediaController.Stop();
            m_MediaController.UnLoad();

            m_MediaController.enabled = false;

            SaveVideoProgress();

            // With a single video the index stays put and the same video reloads.
            if (m_CurrentPlayList.Videos.Count > 1)
            {
                if (forward)
                {
                    IncrementPlayList();
                }
                else
                {
                    DecrementPlayList();
                }

            }

            StartCoroutine(PreparePlayer());
        }

        private void SetHTTPSClientCertificate(string p12FileName, string p12Password)
        {
            if (Application.platform != RuntimePlatform.Android)
                return;

            // Reaches the current Android activity through JNI and passes it to a static method on
            // the native player class. The using blocks release the Java references.
            using (var sUnityActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var sUnityActivity = sUnityActivityClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (var videoManagerClass = new AndroidJavaClass("com.afollestad.easyvideoplayer.VideoPlayerActivity"))
                    {
                        videoManagerClass.CallStatic("AGSetHTPPSClientCertificate", sUnityActivity, p12FileName, p12Password);
                    }
                }
            }
        }

        private void StartVideoDRMLocalServer()
        {

        }

        private void StopVideoDRMLocalServer()
        {

        }
        #endregion
    }
}

/*
 * Forwards play/pause, next, previous and close buttons to a VideoRenderer. It also keeps the play
 * animator in step with playback. Next and previous stay hidden until a VideoPlayerReadyEvent
 * shows whether the current video is at either end of the playlist's order starting from
 * FirstVideoIndex.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.Services.Video
{
    public class VideoControlsRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private Button m_PlayButton;
        [SerializeField]
        private Button m_NextButton;
        [SerializeField]
        private Button m_PreviousButton;
        [SerializeField]
        private Button m_CloseButton;

        [SerializeField]
        private VideoRenderer m_VideoRenderer;
        [SerializeField]
        private Animator m_PlayAnimator;

        private bool _Unregistered;
        /// <summary>
        /// The listeners are added once here, not in Refresh, so each button has a single handler.
        /// Both skip buttons start hidden until the first ready event.
        /// </summary>
        private void Start()
        {
            VideoStore.Instance.RegisterObserver(this);
            m_PlayButton.onClick.AddListener(delegate
            {
                m_VideoRenderer.OnPlayPauseClicked();
            });

            m_NextButton.onClick.AddListener(delegate
            {
                m_VideoRenderer.ChangeVideo(forward: true);
            });

            m_PreviousButton.onClick.AddListener(delegate
            {
                m_VideoRenderer.ChangeVideo(forward: false);
            });

            m_CloseButton.onClick.AddListener(delegate
            {
                m_VideoRenderer.CloseVideo();
            });

            PreviousButtonState(false);
            NextButtonState(false);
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
        /// Re-sets the animator every frame, with "Play" true while the renderer is not playing.
        /// </summary>
        private void Update()
        {
            m_PlayAnimator.SetBool("Play", !m_VideoRenderer.IsPlaying);
        }

        private void NextButtonState(bool state)
        {
              m_NextButton.gameObject.SetActive(state);
        }

        private void PreviousButtonState(bool state)
        {
              m_PreviousButton.gameObject.SetActive(state);
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is VideoPlayerReadyEvent)
            {
                VideoPlayerReadyEvent readyEvent = (VideoPlayerReadyEvent)transition;

                bool isLastVideo = true;
                bool isFirstVideo = true;

                // With one video or none, both flags stay true and both skip buttons are hidden.
                int count = readyEvent.CurrentPlaylist.Videos.Count;
                if (count > 1)
                {
                    // The last video is the one just before FirstVideoIndex, wrapping around. For
                    // example, with 5 videos and a first index of 3, 3 + 5 − 1 = 7 wraps to 2.
                    int lastIndex = readyEvent.FirstVideoIndex + count - 1;
                    if (lastIndex >= count)
                    {
                        lastIndex = lastIndex - count;
                    }

                    // A looping playlist never counts as being at either end, so both skip buttons
                    // are shown. The last check compares the video object, and the first check
                    // compares indices.
                    isLastVideo = readyEvent.CurrentVideo == readyEvent.CurrentPlaylist.Videos[lastIndex] && !readyEvent.CurrentPlaylist.Loop;
                    isFirstVideo = readyEvent.CurrentVideoIndex == readyEvent.FirstVideoIndex && !readyEvent.CurrentPlaylist.Loop;
                }

                NextButtonState(!isLastVideo);
                PreviousButtonState(!isFirstVideo);

                m_PlayAnimator.SetBool("Play", false);
            }
        }
    }
}

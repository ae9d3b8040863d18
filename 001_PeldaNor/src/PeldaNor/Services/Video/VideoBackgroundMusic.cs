/*
 * Plays or stops background music in step with the video store's events, which it observes from
 * Start until it is destroyed. When the store initializes, it remembers the opening context,
 * playing for onboarding and stopping for the service. A received playlist stops the music.
 * Closing the player restarts it only when the context was onboarding.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor.Services.Video
{
    public class VideoBackgroundMusic : FluxBaseRenderer
    {
        [SerializeField] private AudioSource m_AudioSource;

        private VideoOpeningContext m_OpeningContext;

        private void Start()
        {
            FluxBaseMonoBehaviourStore<VideoStore>.Instance.RegisterObserver(this);
        }

        private bool _Unregistered;

        private void OnDestroy()
        {
            // Skips unregistering when the store no longer exists, and the flag limits
            // unregistering to one attempt.
            if (!_Unregistered && FluxBaseMonoBehaviourStore<VideoStore>.InstanceExists)
            {
                FluxBaseMonoBehaviourStore<VideoStore>.Instance.UnregisterObserver(this);
            }
            _Unregistered = true;
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is VideoStoreInitializedEvent)
            {
                // Stored so that the later close event can tell which context the store was opened
                // in.
                m_OpeningContext = FluxBaseMonoBehaviourStore<VideoStore>.Instance.CurrentContext;
                if (m_OpeningContext == VideoOpeningContext.ONBOARDING)
                {
                    m_AudioSource.Play();
                }
                else if (m_OpeningContext == VideoOpeningContext.SERVICE)
                {
                    m_AudioSource.Stop();
                }
            }
            else if (transition is VideoPlaylistReceivedEvent)
            {
                m_AudioSource.Stop();
            }
            else if (transition is VideoPlayerClosedEvent && m_OpeningContext == VideoOpeningContext.ONBOARDING)
            {
                m_AudioSource.Play();
            }
        }
    }
}

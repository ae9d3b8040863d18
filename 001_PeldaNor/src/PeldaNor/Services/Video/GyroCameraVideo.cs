/*
 * Turns a target transform to follow the device gyroscope while a 360-degree video plays. It
 * observes the video store from Start until it is destroyed. The store-initialized, player-closed
 * and playlist-received events switch it off. A player-prepared event switches it on only for the
 * sphere surface. While it is on, LateUpdate copies the gyroscope attitude to the target each
 * frame.
 */
using FluxUnity;
using UnityEngine;

namespace PeldaNor.Services.Video
{
    public class GyroCameraVideo : FluxBaseRenderer
    {
        [SerializeField] private Transform m_Target;

        private bool m_Enabled = false;

        private bool Enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                m_Enabled = value;
                // The gyro sensor follows the flag, and switching off snaps the target back to no
                // rotation.
                Input.gyro.enabled = m_Enabled;
                if (!m_Enabled)
                {
                    m_Target.rotation = Quaternion.identity;
                }
            }
        }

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

        private void LateUpdate()
        {
            if (!Enabled)
            {
                return;
            }

            ApplyGyroRotation();
        }

        public override void Refresh(IFluxEvent transition)
        {
            //Disable for any player state except playing
            if (transition is VideoStoreInitializedEvent || transition is VideoPlayerClosedEvent || transition is VideoPlaylistReceivedEvent)
            {
                Enabled = false;
                return;
            }

            // All other events leave the current state as it is.
            if (transition is VideoPlayerPreparedEvent)
            {
                VideoSurface surface = (transition as VideoPlayerPreparedEvent).Surface;
                Enabled = surface == VideoSurface.SPHERE;
            }
        }
        private void ApplyGyroRotation()
        {
            m_Target.rotation = Input.gyro.attitude;
            // The local half-turn about Z is applied before the world-space turn; the order
            // matters because rotations do not commute.
            m_Target.Rotate(0f, 0f, 180f, Space.Self);
            m_Target.Rotate(270f, 90f, 180f, Space.World);
        }
    }
}

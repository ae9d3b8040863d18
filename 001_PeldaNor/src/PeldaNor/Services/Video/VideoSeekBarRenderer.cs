/*
 * Keeps a slider and time label in step with the active media player and lets the user scrub it.
 * Each frame, Update copies the player's seek value into the slider unless the pointer is over or
 * holding the bar. Pressing pauses playback, and releasing writes the slider value back and
 * resumes. The controller arrives through a player-ready event, either from the store or forwarded
 * by the UI renderer. A close event stops all updates until the next ready event.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaNor.Services.Video
{
    public class VideoSeekBarRenderer : FluxBaseRenderer, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IDragHandler
    {

        [SerializeField]
        private Slider m_Slider;

        [SerializeField]
        private Text m_CurrentTime;

        [SerializeField]
        private Text m_CurrentTimeShadow;

        [SerializeField]
        private VideoRenderer m_VideoRenderer;

        /// <summary>
        /// Seconds after a drag or a programmatic seek before Update sets m_ActiveDrag back to
        /// true.
        /// </summary>
        [SerializeField]
        private float m_DragTime = 0.2f;

        private float m_DeltaTime;

        /// <summary>
        /// False while a drag or seek cooldown is running; OnDrag and SetSlider clear it, and only
        /// Update restores it once m_DragTime has passed.
        /// </summary>
        bool m_ActiveDrag = true;

        /// <summary>
        /// When false the slider is left alone, so playback does not overwrite the position under
        /// the user's pointer.
        /// </summary>
        private bool m_Update = true;

        /// <summary>
        /// Set between press and release so that leaving the bar in mid-drag does not resume slider
        /// updates.
        /// </summary>
        private bool m_Held;

        private MediaPlayerCtrl m_PlayerCtrl;

        /// <summary>
        /// Set by a player-ready event and cleared by a close event; Update and SetSlider do
        /// nothing until it is true.
        /// </summary>
        private bool m_VideoIsReady;

        public float GetSliderValue { get => m_Slider.value; }

        private void OnDisable()
        {
        }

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

        private void Update()
        {

            // Runs before the readiness check, so the cooldown still expires while no video is
            // ready; with 0.2 s at 60 fps it clears after a dozen or so frames.
            if (!m_ActiveDrag)
            {
                m_DeltaTime += Time.deltaTime;
                if (m_DeltaTime > m_DragTime)
                {
                    m_ActiveDrag = true;
                    m_DeltaTime = 0;
                }
            }

            if(!m_Update || !m_VideoIsReady)
            {
                return;
            }

            if (m_PlayerCtrl != null)
            {
                if (m_Slider != null)
                    m_Slider.value = m_PlayerCtrl.GetSeekBarValue();

                RenderVideoTime();
            }
            else
            {
                // Without a controller the labels show zero and the slider rests at the start.
                m_CurrentTime.text = m_CurrentTimeShadow.text = "00:00 / 00:00";
                m_Slider.value = 0;
            }
        }

        private void RenderVideoTime()
        {
            // Duration is in milliseconds and the seek value is a fraction of it, so current time
            // is their product. For example, 125000 ms at 0.5 gives 62500 ms, shown as 01:02 /
            // 02:05.
            int totalMiliseconds = m_PlayerCtrl.GetDuration();

            var totalTime = System.TimeSpan.FromMilliseconds(totalMiliseconds);
            var currentTime = System.TimeSpan.FromMilliseconds(totalMiliseconds * m_PlayerCtrl.GetSeekBarValue());
            // Only the minute and second components are printed, each padded to two digits.
            string durationText = string.Format("{0:D2}:{1:D2}", totalTime.Minutes, totalTime.Seconds);
            string currentText = string.Format("{0:D2}:{1:D2}", currentTime.Minutes, currentTime.Seconds);

            m_CurrentTime.text = m_CurrentTimeShadow.text = string.Format("{0} / {1}", currentText, durationText);

        }

        #endregion

        public void SetSlider(MediaPlayerCtrl player, float value)
        {

            // Ignored until the player is ready. The value goes into the slider first and is then
            // read back from it, so the slider's own range limits what reaches the player.
            if(player != null && m_VideoIsReady)
            {
                // Starting the cooldown and re-enabling updates marks this as a fresh seek and
                // lets playback drive the bar again.
                m_ActiveDrag = false;
                m_Update = true;
                m_PlayerCtrl = player;

                m_Slider.value = value;

                m_PlayerCtrl.SetSeekBarValue(m_Slider.value);
            }
        }


        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hovering freezes automatic updates so the thumb does not move under the pointer.
            m_Update = false;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!m_Held)
                m_Update = true;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            m_Held = true;
            m_Update = false;
            // Playback stays paused for the whole press, so scrubbing does not fight a moving
            // video; release resumes it.
            m_VideoRenderer.PausePlayer();
        }

        public void OnPointerUp(PointerEventData eventData)
        {

            if (m_PlayerCtrl != null)
            {
                // The chosen position reaches the player only on release, so it seeks once rather
                // than on every drag step.
                m_PlayerCtrl.SetSeekBarValue(m_Slider.value);
            }

            m_Held = false;
            m_Update = true;
            m_VideoRenderer.ResumePlayer();
        }


        public void OnDrag(PointerEventData eventData)
        {
            // Dragging only starts the cooldown that Update later ends; further drag events during
            // it change nothing.
            if (!m_ActiveDrag)
                return;

            m_ActiveDrag = false;
        }

        /// <summary>
        /// Lets the UI renderer check whether this bar has already received a ready event.
        /// </summary>
        public bool GetVideoIsReady()
        {
            return m_VideoIsReady;
        }

        /// <summary>
        /// Forces the player to know of the new player ready event if reloading
        /// </summary>
        /// <param name="evt"></param>
        public void ForceRefreshPlayerReady(VideoPlayerReadyEvent evt)
        {
            // Readiness is set before SetSlider, which would otherwise ignore the call, and the
            // given controller is then moved to the event's seek position.
            m_VideoIsReady = true;
            var seekTime = evt.SeekTime;
            var controller = evt.Controller;
            SetSlider(controller, seekTime);
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is VideoPlayerReadyEvent)
            {
                ForceRefreshPlayerReady(transition as VideoPlayerReadyEvent);
            }
            else if (transition is VideoPlayerClosedEvent)
            {
                m_VideoIsReady = false;
            }
        }

    }
}

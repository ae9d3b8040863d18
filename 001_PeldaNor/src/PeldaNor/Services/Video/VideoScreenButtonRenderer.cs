/*
 * Turns taps and drags on the video screen into two behaviours. A short tap flips a bool toggle
 * and fires the animator's Normal trigger, while a drag rotates a transform to look around.
 * Rotation turns on only after the video store reports a player prepared on a sphere surface. Any
 * initialize, playlist or close event, or a prepared event for another surface, switches it off
 * and resets the view.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaNor.Services.Video
{
    public class VideoScreenButtonRenderer : FluxBaseRenderer, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {

        [SerializeField]
        private Cynero.MK.Planet.AnimatorBoolToggle m_Toogle;

        [SerializeField]
        private Animator m_Animator;

        [SerializeField]
        private EventSystem m_EventSystem;

        [Header("Swiping Values")]
        [SerializeField]
        private Transform m_RotateTransform;

        [SerializeField]
        private float m_RotationSpeed = 5;

        [SerializeField]
        private float m_InvertPitch = 1;

        [SerializeField]
        private bool m_CanRotate;

        /// <summary>
        /// Accumulated drag angles in degrees, rebuilt into a target rotation on every drag and
        /// cleared together with the transform whenever rotation is turned off.
        /// </summary>
        private float m_Pitch, m_Yaw;

        private bool CanRotate
        {
            get
            {
                return m_CanRotate;
            }
            set
            {
                m_CanRotate = value;
                // Turning rotation off resets both angles and the local rotation, so the next
                // sphere video starts facing forward instead of where the last drag left it.
                if (!m_CanRotate)
                {
                    m_Pitch = 0;
                    m_Yaw = 0;
                    m_RotateTransform.localRotation = Quaternion.identity;
                }
            }
        }
        private Vector2 m_StartClick;
        private bool m_Clicked;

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
        #endregion

        public void OnPointerDown(PointerEventData eventData)
        {
            m_StartClick = eventData.position;
            m_Clicked = true;
        }

        public void OnDrag(PointerEventData eventData)
        {

            if (!CanRotate) return;
            // Each axis moves by pixel delta times speed, invert factor and frame time. For
            // example, delta.y 10, speed 5, factor 1 and deltaTime 0.02 lower pitch by 1 degree.
            // The invert factor scales yaw as well as pitch.
            m_Pitch -= eventData.delta.y * m_RotationSpeed * m_InvertPitch * Time.deltaTime;
            m_Yaw -= eventData.delta.x * m_RotationSpeed * m_InvertPitch * Time.deltaTime;

            Quaternion target = Quaternion.Euler(new Vector3(m_Pitch, m_Yaw, 0));
            // The transform eases toward the target rather than snapping, closing part of the
            // remaining gap on each drag event.
            m_RotateTransform.rotation = Quaternion.Slerp(m_RotateTransform.rotation, target, 5 * Time.deltaTime);
            // Any drag cancels the pending tap, so releasing after a drag does not toggle.
            m_Clicked = false;
        }
        public void OnPointerUp(PointerEventData eventData)
        {

            // Counts as a tap only if no drag happened and the release lies within the event
            // system's drag threshold of the press point.
            if (m_Clicked && Mathf.Abs(Vector2.Distance(eventData.position, m_StartClick)) < m_EventSystem.pixelDragThreshold)
            {
                m_Toogle.Toggle();
                m_Animator.SetTrigger("Normal");
            }
        }

        #region UI refresh
        public override void Refresh(IFluxEvent transition)
        {

            // Store events decide rotation: initialize, playlist and close disable it, and a
            // prepared player enables it only for a sphere surface.
            if (transition is VideoStoreInitializedEvent || transition is VideoPlaylistReceivedEvent || transition is VideoPlayerClosedEvent)
                CanRotate = false;
            else if (transition is VideoPlayerPreparedEvent)
            {
                var type = (transition as VideoPlayerPreparedEvent).Surface;
                CanRotate = (type == VideoSurface.SPHERE);
            }
        }
        #endregion
    }
}

// Stand-in for UnityEngine.UI: ScrollRect moving its content by drag, velocity and normalized position, with content size against the viewport.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public partial class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] float m_ScrollSensitivity = 1.0f;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] Scrollbar m_HorizontalScrollbar;
        [SerializeField] Scrollbar m_VerticalScrollbar;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        Vector2 m_Velocity;
        bool m_Dragging;
        Vector2 m_PointerStartLocalCursor;
        Vector2 m_ContentStartPosition;
        Vector2 m_PrevPosition;
        bool m_HasPrevPosition; // unset until the first LateUpdate, which therefore reports the position once

        public RectTransform content { get { return m_Content; } set { m_Content = value; m_HasOrigin = false; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        protected RectTransform viewRect
        {
            get { if (m_Viewport != null) return m_Viewport; var rt = transform as RectTransform; return rt != null ? rt : GetComponent<RectTransform>(); }
        }

        /// <summary>How far the content reaches past the viewport on each axis (zero when it fits).</summary>
        Vector2 HiddenSize()
        {
            if (m_Content == null || viewRect == null) return Vector2.zero;
            var c = m_Content.rect.size;
            var v = viewRect.rect.size;
            return new Vector2(Mathf.Max(0f, c.x - v.x), Mathf.Max(0f, c.y - v.y));
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        // Content moves left (x) / up (y) as it scrolls: horizontal 0 is the left edge, vertical 1 the top edge.
        float GetNormalizedPosition(int axis)
        {
            float hidden = Axis(HiddenSize(), axis);
            if (m_Content == null || hidden <= 0f) return axis == 0 ? 0f : 1f;
            float pos = Axis(m_Content.anchoredPosition, axis) - Axis(ContentOrigin(), axis);
            return axis == 0 ? -pos / hidden : 1f - pos / hidden;
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            float hidden = Axis(HiddenSize(), axis);
            float offset = axis == 0 ? -value * hidden : (1f - value) * hidden;
            var p = m_Content.anchoredPosition;
            float target = Axis(ContentOrigin(), axis) + offset;
            if (Mathf.Abs(Axis(p, axis) - target) > 0.0001f)
            {
                if (axis == 0) { p.x = target; m_Velocity.x = 0; } else { p.y = target; m_Velocity.y = 0; }
                m_Content.anchoredPosition = p;
                UpdateBars();
            }
        }

        static float Axis(Vector2 v, int axis) { return axis == 0 ? v.x : v.y; }

        Vector2 m_Origin;
        bool m_HasOrigin;
        Vector2 ContentOrigin()
        {
            // The origin is the content's anchoredPosition the first time it is needed, and only
            // assigning content resets it. Normalized position and clamping measure from that
            // spot, so content that starts scrolled treats it as the start. Unity derives both
            // from the current bounds of the content and the viewport.
            if (!m_HasOrigin && m_Content != null) { m_Origin = m_Content.anchoredPosition; m_HasOrigin = true; }
            return m_Origin;
        }

        public virtual void StopMovement() { m_Velocity = Vector2.zero; }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            ContentOrigin();
            // The raw screen position is stored, so drag deltas are in screen pixels. Unity first
            // converts the pointer into the viewport's local space, so on a scaled canvas it moves
            // content by a different amount.
            m_PointerStartLocalCursor = eventData.position;
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            var delta = eventData.position - m_PointerStartLocalCursor;
            SetContentAnchoredPosition(m_ContentStartPosition + delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            ContentOrigin();
            var delta = data.scrollDelta;
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            SetContentAnchoredPosition(m_Content.anchoredPosition + delta * m_ScrollSensitivity);
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            // Elastic is clamped just like Clamped and m_Elasticity is never read, so content
            // never overshoots. In Unity, Elastic lets a drag go past the edges and springs back
            // in LateUpdate.
            if (m_MovementType != MovementType.Unrestricted) position = Clamp(position);
            if (position != m_Content.anchoredPosition)
            {
                m_Content.anchoredPosition = position;
                UpdateBars();
            }
        }

        Vector2 Clamp(Vector2 position)
        {
            var origin = ContentOrigin();
            var hidden = HiddenSize();
            position.x = Mathf.Clamp(position.x, origin.x - hidden.x, origin.x);
            position.y = Mathf.Clamp(position.y, origin.y, origin.y + hidden.y);
            return position;
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (!m_Dragging && m_Velocity != Vector2.zero && dt > 0f)
            {
                var position = m_Content.anchoredPosition + m_Velocity * dt;
                if (m_Inertia)
                {
                    m_Velocity *= Mathf.Pow(m_DecelerationRate, dt);
                    if (Mathf.Abs(m_Velocity.x) < 1) m_Velocity.x = 0;
                    if (Mathf.Abs(m_Velocity.y) < 1) m_Velocity.y = 0;
                }
                else m_Velocity = Vector2.zero;
                SetContentAnchoredPosition(position);
            }
            if (m_Dragging && m_Inertia && dt > 0f)
            {
                var newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / dt;
                m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, dt * 10);
            }
            if (!m_HasPrevPosition || m_Content.anchoredPosition != m_PrevPosition)
            {
                m_OnValueChanged.Invoke(normalizedPosition);
                m_PrevPosition = m_Content.anchoredPosition;
                m_HasPrevPosition = true;
            }
        }

        /// <summary>
        /// Only the bar values are pushed. Unlike Unity, the bars' size is never set from the
        /// viewport-to-content ratio, and moving a scrollbar does not scroll the content, since
        /// nothing listens to its onValueChanged.
        /// </summary>
        void UpdateBars()
        {
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Content != null) { ContentOrigin(); m_PrevPosition = m_Content.anchoredPosition; }
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }
    }
}

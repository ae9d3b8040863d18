// Stand-in for UnityEngine.UI.ScrollSnaps (UI extension): a snap scroller that centres a child of its content (child 0), at once or eased over time.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.ScrollSnaps
{
    public partial class Scroller
    {
        public interface IInterpolator { float GetInterpolation(float input); }

        /// <summary>Runs past the end and settles back; tension sets how far.</summary>
        public partial class OvershootInterpolator : IInterpolator
        {
            readonly float m_Tension;
            public OvershootInterpolator() : this(2f) { }
            public OvershootInterpolator(float tension) { m_Tension = tension; }
            public float GetInterpolation(float t) { t -= 1f; return t * t * ((m_Tension + 1f) * t + m_Tension) + 1f; }
        }
    }

    public partial class DirectionalScrollSnap : UIBehaviour
    {
        readonly List<RectTransform> m_Snappables = new List<RectTransform>();
        Vector2 m_Start, m_Target;
        float m_Duration, m_Elapsed;
        bool m_Scrolling;
        Scroller.IInterpolator m_Interpolator;
        Vector2 m_LastPosition;

        public Vector2 velocity { get; private set; }

        RectTransform content { get { return transform.childCount > 0 ? transform.GetChild(0) as RectTransform ?? transform.GetChild(0).GetComponent<RectTransform>() : null; } }
        RectTransform rectTransform { get { return transform as RectTransform ?? GetComponent<RectTransform>(); } }

        /// <summary>Collects the active children of the content as the snap positions.</summary>
        public void UpdateLayout()
        {
            m_Snappables.Clear();
            var c = content;
            if (c == null) return;
            for (int i = 0; i < c.childCount; i++)
            {
                var child = c.GetChild(i);
                if (!child.gameObject.activeInHierarchy) continue;
                var rt = child as RectTransform ?? child.GetComponent<RectTransform>();
                if (rt != null) m_Snappables.Add(rt);
            }
        }

        /// <summary>The content position that puts the child at the centre of the scroller.</summary>
        public bool GetPositionOfChild(RectTransform child, out Vector2 position)
        {
            var c = content;
            position = c != null ? c.anchoredPosition : Vector2.zero;
            if (c == null || child == null || !child.IsChildOf(c)) return false;
            Vector3 childCenter = c.localPosition + child.localPosition + (Vector3)child.rect.center;
            Vector2 offset = rectTransform.rect.center - (Vector2)childCenter;
            position = c.anchoredPosition + offset;
            return true;
        }

        public bool JumpToSnapIndex(int index)
        {
            if (m_Snappables.Count == 0) UpdateLayout();
            if (index < 0 || index >= m_Snappables.Count) return false;
            Vector2 position;
            if (!GetPositionOfChild(m_Snappables[index], out position)) return false;
            m_Scrolling = false;
            content.anchoredPosition = position;
            m_LastPosition = position;
            velocity = Vector2.zero;
            return true;
        }

        public bool ScrollToSnappableChild(RectTransform child, float duration, Scroller.IInterpolator interpolator)
        {
            Vector2 position;
            if (!GetPositionOfChild(child, out position)) return false;
            if (duration <= 0f) { content.anchoredPosition = position; return true; }
            m_Start = content.anchoredPosition;
            m_Target = position;
            m_Duration = duration;
            m_Elapsed = 0f;
            m_Interpolator = interpolator;
            m_Scrolling = true;
            return true;
        }

        protected virtual void LateUpdate()
        {
            var c = content;
            if (c == null) return;
            if (m_Scrolling)
            {
                m_Elapsed += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(m_Elapsed / m_Duration);
                float k = m_Interpolator != null ? m_Interpolator.GetInterpolation(t) : t;
                c.anchoredPosition = m_Start + (m_Target - m_Start) * k;
                if (t >= 1f) { c.anchoredPosition = m_Target; m_Scrolling = false; }
            }
            float dt = Time.unscaledDeltaTime;
            velocity = dt > 0f ? (c.anchoredPosition - m_LastPosition) / dt : Vector2.zero;
            m_LastPosition = c.anchoredPosition;
        }
    }
}

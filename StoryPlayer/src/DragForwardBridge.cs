/*
 * Turns a UI drag gesture into movement in world space. Each drag callback maps the mouse position
 * through the main camera and raises OnDragEvent with the change since the previous callback.
 * OnBeginDrag seeds the last position, so the first delta is measured from where the drag started.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using UnityEngine.Events;

namespace StoryPlayer
{
    [System.Serializable]
    public class MyVvector2Event : UnityEvent<Vector2> { }
    [System.Serializable]
    public class MyFloatEvent : UnityEvent<float> { }

    public class DragForwardBridge : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public MyVvector2Event OnDragEvent;
        Vector2 m_LastPos;
        public void OnBeginDrag(PointerEventData eventData)
        {
            // The start position keeps both coordinates, matching the positions read in OnDrag.
            m_LastPos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
        }
        public void OnDrag(PointerEventData data)
        {
            Vector2 pos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            // Example: a last position of (1, 2) and a current position of (1.5, 2.25) give a
            // delta of (0.5, 0.25) in world units.
            Vector2 delta = pos - m_LastPos;
            m_LastPos = pos;
            if (OnDragEvent != null) OnDragEvent.Invoke(delta);
        }
        public void OnEndDrag(PointerEventData eventData) { }
    }
}

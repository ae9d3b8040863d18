/*
 * Controls EnhancedScroller snapping around user drags. Snapping is turned off at start and
 * whenever a drag begins. When a drag ends, BeforeSnapping runs and the stored velocity is zeroed.
 * The scroller then snaps to a page at once if PageSnapping is set, or otherwise has snapping
 * turned back on.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaNor
{
    [RequireComponent(typeof(EnhancedScroller))]
    public class SnapControler : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        private EnhancedScroller m_Scroller;

        private bool m_FinshedDragging;

        // Use this for initialization
        void Start()
        {
            m_Scroller = this.GetComponent<EnhancedScroller>();
            m_Scroller.snapping = false;
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void OnBeginDrag(PointerEventData data)
        {
            m_Scroller.snapping = false;
        }

        public void OnEndDrag(PointerEventData data)
        {
            m_Scroller.BeforeSnapping();
            m_Scroller.PreviousVelocity = 0;
            if (m_Scroller.PageSnapping)
            {
                m_Scroller.Snap();

            }
            else
            {
                m_Scroller.snapping = true;
            }
        }
    }
}

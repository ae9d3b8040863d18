// Stand-in for UnityEngine.EventSystems (UI): EventSystem keeping the selection and raycasting Input's pointer through the raycasters.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        public static EventSystem current
        {
            get { s_Systems.RemoveAll(s => s == null); return s_Systems.Count > 0 ? s_Systems[0] : null; }
            set { s_Systems.Remove(value); if (value != null) s_Systems.Insert(0, value); }
        }

        public int pixelDragThreshold = 10;
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public GameObject lastSelectedGameObject { get; private set; }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call returns silently here; Unity's EventSystem refuses it too but logs an
            // error.
            if (m_SelectionGuard || selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            var old = m_CurrentSelected;
            if (old != null)
                foreach (var h in old.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
            lastSelectedGameObject = old;
            m_CurrentSelected = selected;
            if (selected != null)
                foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            m_SelectionGuard = false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var module in BaseRaycaster.s_Raycasters.ToArray())
            {
                if (module == null || !module.IsActive()) continue;
                module.Raycast(eventData, raycastResults);
            }
            raycastResults.Sort(RaycastComparer);
        }

        /// <summary>
        /// Unity's comparer, when modules differ, also weighs their event cameras' depths and later
        /// the sorting layers; this stub skips both.
        /// </summary>
        static int RaycastComparer(RaycastResult lhs, RaycastResult rhs)
        {
            if (lhs.module != rhs.module)
            {
                if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
                    return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
                if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority)
                    return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
            }
            if (lhs.sortingOrder != rhs.sortingOrder) return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
            if (lhs.depth != rhs.depth) return rhs.depth.CompareTo(lhs.depth);
            if (lhs.distance != rhs.distance) return lhs.distance.CompareTo(rhs.distance);
            return lhs.index.CompareTo(rhs.index);
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        /// <summary>True when a raycaster reports an object under the mouse (pointerId below 0) or under the touch with that finger id, as Input reports them.</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            Vector2 position;
            if (pointerId < 0)
            {
                if (!Input.mousePresent) return false;
                position = Input.mousePosition;
            }
            else
            {
                int i = System.Array.FindIndex(Input.touches, t => t.fingerId == pointerId);
                if (i < 0) return false;
                position = Input.touches[i].position;
            }
            var data = new PointerEventData(this) { pointerId = pointerId, position = position };
            var results = new List<RaycastResult>();
            RaycastAll(data, results);
            return results.Count > 0;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Systems.Contains(this)) s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }
    }
}

// Stand-in for UnityEngine.EventSystems (UI): raycasters that the event system asks which objects lie under a pointer.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract partial class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Raycasters.Contains(this)) s_Raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            s_Raycasters.Remove(this);
            base.OnDisable();
        }

        public override string ToString() { return "Name: " + gameObject + "\neventCamera: " + eventCamera; }
    }

    /// <summary>2D physics is not simulated, so this raycaster reports no hits.</summary>
    public partial class Physics2DRaycaster : BaseRaycaster
    {
        public LayerMask eventMask = -1;
        public override Camera eventCamera { get { var c = GetComponent<Camera>(); return c != null ? c : Camera.main; } }
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }

    /// <summary>3D physics is not simulated, so this raycaster reports no hits.</summary>
    public partial class PhysicsRaycaster : BaseRaycaster
    {
        public LayerMask eventMask = -1;
        public override Camera eventCamera { get { var c = GetComponent<Camera>(); return c != null ? c : Camera.main; } }
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }
}

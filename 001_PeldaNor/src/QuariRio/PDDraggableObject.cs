/*
 * Lets the player drag a physics object. A click from the manager enables its TargetJoint2D, then
 * each frame the joint's target follows the cursor in world space. Releasing the mouse disables
 * the joint again.
 */
using UnityEngine;

namespace QuariRio
{
    public class PDDraggableObject : PDClickableObject
    {
        private TargetJoint2D _TargetJoint2D;

        private bool _Triggered;

        private void Start()
        {
            _TargetJoint2D = GetComponent<TargetJoint2D>();

            // Start throws if no TargetJoint2D is present, so Click and Update can assume the
            // joint exists.
            if (_TargetJoint2D == null)
                throw new System.NullReferenceException("Draggable Object does not work without a Target Joint 2D.");
        }

        private void Update()
        {
            if (!_Triggered)
                return;

            // Release is checked before the target is moved, so the joint is not updated on the
            // release frame.
            if (Input.GetMouseButtonUp(0))
            {
                _Triggered = false;
                _TargetJoint2D.enabled = false;
                return;
            }

            // Uses Camera.main, not the manager's serialized camera.
            _TargetJoint2D.target = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }

        public override void Click()
        {
            _Triggered = true;
            _TargetJoint2D.enabled = true;
        }
    }
}

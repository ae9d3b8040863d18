/*
 * A clickable object that, once clicked, is pulled toward the mouse by its TargetJoint2D every
 * frame. When the left button is released, the joint is turned off and the body moves freely.
 */
namespace DorraFen
{
    using System;
    using UnityEngine;

    public class ADDraggableObject : ADClickableObject
    {
        private TargetJoint2D _targetJoint2D;
        
        private bool _triggered;

        private void Start()
        {
            this._targetJoint2D = this.GetComponent<UnityEngine.TargetJoint2D>();
            // Fails at start when the joint is absent, since Click and Update use it without
            // checks.
            if (this._targetJoint2D == null)
            {
                throw new NullReferenceException("Draggable Object does not work without a Target Joint 2D.");
            }
        }

        private void Update()
        {
            if (!this._triggered)
            {
                return;
            }
            if (Input.GetMouseButtonUp(0))
            {
                this._triggered = false;
                this._targetJoint2D.enabled = false;
                return;
            }
            this._targetJoint2D.target = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }

        public override void Click()
        {
            this._triggered = true;
            this._targetJoint2D.enabled = true;
        }
    }
}

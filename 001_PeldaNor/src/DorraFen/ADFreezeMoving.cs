/*
 * Switches this object's Rigidbody2D between static and dynamic to follow the shared static Freeze
 * flag, but only while the store's drawing manager has FreezeWhileDrawing set; Classify also waits
 * on this flag.
 */
using FluxUnity;
using UnityEngine;

namespace DorraFen
{
    public class ADFreezeMoving : MonoBehaviour
    {
        private Rigidbody2D _RigidBody;
        private ADDrawingManager _DrawingManager;
        public static bool Freeze;

        private void Start()
        {
            _RigidBody = GetComponent<Rigidbody2D>();
            _DrawingManager = FluxBaseMonoBehaviourStore<ADStore>.Instance.DrawingManager;
        }

        private void Update()
        {
            if (_DrawingManager.FreezeWhileDrawing)
            {
                _RigidBody.bodyType = Freeze ? RigidbodyType2D.Static : RigidbodyType2D.Dynamic;
            }
        }
    }
}

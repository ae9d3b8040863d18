/*
 * Makes its body Static while the shared PDFreezeMoving.Freeze flag is set and Dynamic otherwise,
 * checked every frame, but only while the drawing manager's FreezeWhileDrawing is on.
 */
using UnityEngine;

namespace QuariRio
{
    public class PDFreezeMoving : MonoBehaviour
    {
        private Rigidbody2D _RigidBody;
        private PDDrawingManager _DrawingManager;
        public static bool Freeze;

        void Start()
        {
            _RigidBody = GetComponent<Rigidbody2D>();
            _DrawingManager = PDStore.Instance.DrawingManager;
        }

        void Update()
        {
            if (_DrawingManager.FreezeWhileDrawing)
            {
                _RigidBody.bodyType = Freeze ? RigidbodyType2D.Static : RigidbodyType2D.Dynamic;
            }
        }
    }
}

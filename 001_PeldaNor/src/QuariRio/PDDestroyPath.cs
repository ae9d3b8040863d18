/*
 * Gives a drawn object a limited lifetime. It takes the vertex list, lifetime and permanence flag
 * from the drawing manager. When the mouse is released, only the newest drawing averages its
 * vertices and starts counting down. When the count reaches zero, the object is destroyed unless
 * it is permanent.
 */
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;

namespace QuariRio
{
    public class PDDestroyPath : MonoBehaviour
    {
        private List<Vector2> _NewVertices = new List<Vector2>();

        public bool IsPermanent;
        public float DestroyCounter;

        private Vector2 _CenterOfMass = Vector2.zero;

        private bool _CanDestroy = false;
        private bool _DynamicMass = false;
        private float _MassScale;

        private PDDrawingManager _DrawingManager;
        
        private void Start()
        {
            _DrawingManager = FluxBaseMonoBehaviourStore<PDStore>.Instance.DrawingManager;
            // The list reference is shared with the manager, not copied.
            _NewVertices = _DrawingManager.NewVertices;
            DestroyCounter = _DrawingManager.LifeTime;
            IsPermanent = _DrawingManager.IsPermanent;
        }

        private void Update()
        {
            if (Input.GetMouseButtonUp(0))
            {
                // Only the newest clone matches. With CloneNumber 5, only the object named
                // "Drawing4" starts its countdown.
                if (name.Equals("Drawing" + (_DrawingManager.CloneNumber - 1)))
                {
                    foreach (Vector2 vertex in _NewVertices)
                    {
                        _CenterOfMass += vertex;
                    }

                    // For example, vertices (0,0) and (2,4) give (1,2). An empty list divides by
                    // zero, which gives non-finite components rather than an exception.
                    _CenterOfMass /= _NewVertices.Count;

                    _CanDestroy = true;
                }
            }
            
            // For example, a LifeTime of 3 destroys the drawing about three seconds after release.
            // A lifetime of zero or less never starts counting.
            if (DestroyCounter > 0.0f && !IsPermanent && _CanDestroy)
            {
                DestroyCounter -= Time.deltaTime;
                
                if (DestroyCounter <= 0.0f)
                {
                    Destroy(gameObject);
                }
            }
        }


    }
}

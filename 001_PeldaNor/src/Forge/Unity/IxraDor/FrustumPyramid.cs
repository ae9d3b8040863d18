/*
 * Sizes this object as a pyramid matching a camera's view out to a reference sphere's depth, then
 * tracks which trigger colliders lie wholly inside it. Init reads the sphere's size and the
 * camera's field of view once, and SetFrustumSize rescales width and depth against a 1920x1080
 * reference. Trigger callbacks re-test each collider on enter and stay, keeping collidingList as
 * the current set and firing the enter and exit events only when membership changes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FrustumPyramid : MonoBehaviour
    {
        [SerializeField]
        private Camera cameraFrustumReference;

        [Header("Frustum dimension references")]
        [SerializeField]
        private Transform frustumSphere;

        [SerializeField]
        private LayerMask layerMask = 0;

        /// <summary>
        /// The 16:9 scale set by Init; SetFrustumSize multiplies from it, so before Init every axis
        /// comes out zero.
        /// </summary>
        private Vector3 originalScale_16_9;
        private Vector3 scale;

        private float tanFov;

        /// <summary>
        /// Makes Init run once, whether reached from Awake or an outside call.
        /// </summary>
        private bool initialized = false;

        private static float X_CANVAS_16_9 = 1920;
        private static float Z_CANVAS_16_9 = 1080;

        private List<Collider> collidingList = new List<Collider>();
        private float sphereRay;

        public event Action<Collider> onCollidingObjectEnter;
        public event Action<Collider> onCollidingObjectExit;

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Example: a sphere mesh 1 deep with lossy z scale 10 gives sphereRay 10, so y position -5
        /// and y scale 5; a 60 degree field of view gives tan(30°) ≈ 0.577, z scale ≈ 5.77 and x
        /// scale ≈ 10.26 for the 16:9 width.
        /// </summary>
        public void Init()
        {
            if (false == initialized)
            {
                float sphereRaw = frustumSphere.GetComponent<MeshFilter>().mesh.bounds.size.z;
                sphereRay = sphereRaw * frustumSphere.lossyScale.z;

                Vector3 t = transform.localPosition;
                t.y = -sphereRay / 2;
                transform.localPosition = t;
                originalScale_16_9 = transform.localScale;
                originalScale_16_9.y = sphereRay / 2;

                // Half the vertical field of view, converted from degrees to radians at pi/180 per
                // degree.
                float FovRad = 0.017453292f * (cameraFrustumReference.fieldOfView / 2);
                tanFov = Mathf.Tan(FovRad);

                // sphereRay : z = tan(fov/2) : 1  ==> z = sphereRay * tan(fov/2);
                originalScale_16_9.z = sphereRay * tanFov;

                originalScale_16_9.x = originalScale_16_9.z * 16f / 9f;
                transform.localScale = originalScale_16_9;
                initialized = true;
            }
        }

        /// <summary>
        /// A 960x1080 bound halves the x scale and keeps z, while y stays at the Init depth.
        /// </summary>
        public void SetFrustumSize(Vector2 boundSize)
        {
            scale.x = originalScale_16_9.x * (boundSize.x / X_CANVAS_16_9);
            scale.z = originalScale_16_9.z * (boundSize.y / Z_CANVAS_16_9);
            scale.y = originalScale_16_9.y;

            transform.localScale = scale;
        }

        /// <summary>
        /// Enter and stay both re-test, since a collider can move wholly inside or partly out while
        /// it keeps touching the trigger.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            UpdateTotallyCollidingObjectList(other);
        }

        private void OnTriggerExit(Collider other)
        {
            RemoveAndNotifyCollider(other);
        }

        private void OnTriggerStay(Collider other)
        {
            UpdateTotallyCollidingObjectList(other);
        }

        private void UpdateTotallyCollidingObjectList(Collider other)
        {
            if (IsTotallyOverlap(other))
            {
                AddAndNotifyCollider(other);
            }
            else
            {
                RemoveAndNotifyCollider(other);
            }
        }

        /// <summary>
        /// The contains check makes the enter event fire once per entry rather than on every stay.
        /// </summary>
        private void AddAndNotifyCollider(Collider other)
        {
            if (false == collidingList.Contains(other))
            {
                collidingList.Add(other);
                if (onCollidingObjectEnter != null)
                {
                    onCollidingObjectEnter(other);
                }
            }
        }

        private void RemoveAndNotifyCollider(Collider other)
        {
            if (collidingList.Contains(other))
            {
                collidingList.Remove(other);
                if (onCollidingObjectExit != null)
                {
                    onCollidingObjectExit(other);
                }
            }
        }

        /// <summary>
        /// Tests only the bounding box's max and min corners, and both must pass.
        /// </summary>
        private bool IsTotallyOverlap(Collider other)
        {
            bool IsOverlapping = true;

            IsOverlapping &= ContainsPoint(other.bounds.max);
            IsOverlapping &= ContainsPoint(other.bounds.min);
            return IsOverlapping;
        }

        /// <summary>
        /// A point counts as inside when a ray from it toward this object's origin hits nothing on
        /// layerMask along the way.
        /// </summary>
        private bool ContainsPoint(Vector3 point)
        {
            Vector3 dir = transform.position - point;
            return Physics.Raycast(point, dir.normalized, dir.magnitude, layerMask) == false;
        }

        /// <summary>
        /// Clears membership without raising exit events.
        /// </summary>
        public void Reset()
        {
            collidingList.Clear();
        }

        public float GetFov()
        {
            return cameraFrustumReference.fieldOfView;
        }

        public float GetAspectRatio()
        {
            return cameraFrustumReference.aspect;
        }

        public float GetSphereRay()
        {
            return sphereRay;
        }

        public Camera GetCamera()
        {
            return cameraFrustumReference;
        }
    }
}

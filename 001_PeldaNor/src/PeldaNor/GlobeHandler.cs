/*
 * A globe that the user controls with touch. One finger drags it round by turning the point first
 * touched toward the point now under the finger. Two fingers twist it about an axis through their
 * midpoint and pinch its uniform scale, with the glow scaled to match. When no finger is down, the
 * last twist or drag keeps it spinning at a speed that fades each frame. Input is read only after
 * SetInteractable(true). AddMarker places objects on the surface from latitude and longitude
 * through Convert.
 */
using System;
using UnityEngine;
using PeldaNor;

namespace PeldaNor
{
    public class GlobeHandler : MonoBehaviour
    {
        /// <summary>
        /// Limits on localScale for pinch zoom, not camera distances.
        /// </summary>
        private const float MIN_ZOOM_DISTANCE = 5f;
        private const float MAX_ZOOM_DISTANCE = 13.7f;
        /// <summary>
        /// The globe-local point under the finger when a one-finger drag started; null whenever
        /// exactly one finger is not down.
        /// </summary>
        private Vector3? m_DragStartPoint;
        /// <summary>
        /// World-space twist axis, taken once at the start of a two-finger gesture and cleared when
        /// fewer than two fingers remain.
        /// </summary>
        private Vector3? m_Axis;
        /// <summary>
        /// The vector between the two fingers as last measured, so each frame adds only the new
        /// twist angle.
        /// </summary>
        private Vector3 m_StartVector;
        private Vector3 m_AngularAxis;
        /// <summary>
        /// Drag spin in degrees per frame, from the last finger movement times scalar.
        /// </summary>
        public Vector2 m_Inertia;
        public float m_AngularInertia;
        public Transform GlowTransform;
        public float PinchSensitivity = 2f;

        public float scalar = 0.05f;
        public float drag = 1f;

        public float GlowScalar = 122f/1000f; // value seems to work

        /// <summary>
        /// False until SetInteractable is called, so a new globe ignores touches.
        /// </summary>
        private bool Interactable { get; set; }

        // Use this for initialization
        void Start()
        {

            // The glow keeps the same ratio to the globe's scale here and after every pinch.
            GlowTransform.localScale = transform.localScale * GlowScalar;
        }

        // Update is called once per frame
        void Update()
        {
            if (Interactable)
                CheckInput();
        }

        /// <summary>
        /// Clears both inertias so the globe stops at once, whichever way it is switched.
        /// </summary>
        public void SetInteractable(bool value)
        {
            this.Interactable = value;
            m_AngularInertia = 0;
            m_Inertia = Vector2.zero;
        }

        void CheckInput()
        {
            if (Input.touchCount == 1)
            {
                if(m_DragStartPoint == null)
                    m_DragStartPoint = GetTouchedPoint(Input.mousePosition);

                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    Vector3 touch = GetTouchedPoint(Input.mousePosition);
                    // The rotation that carries the start point onto the point now touched; it is
                    // added to the current rotation on every moved frame.
                    Quaternion r = Quaternion.FromToRotation(m_DragStartPoint.Value, touch);
                    transform.localRotation *= r;
                    // For example, a finger delta of (20, -10) with scalar 0.05 stores an inertia
                    // of (1, -0.5).
                    m_Inertia = Input.GetTouch(0).deltaPosition * scalar;
                    m_AngularInertia = 0;
                }

                // A new touch stops any spin that is still going.
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    m_Inertia = Vector2.zero;
                    m_AngularInertia = 0;
                }
            }
            else if (Input.touchCount == 2)
            {
                Vector3 p1 = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
                Vector3 p2 = new Vector3(Input.GetTouch(1).position.x, Input.GetTouch(1).position.y, 0);

                if (m_Axis == null)
                {
                    m_StartVector = p2 - p1;
                    Vector3 middle = GetTouchedPoint(Vector3.Lerp(p1, p2, 0.5f));

                    // The axis runs from the globe's centre through the surface point between the
                    // two fingers.
                    m_Axis = (gameObject.transform.TransformPoint(middle) - transform.position).normalized;
                }

                Touch touch0 = Input.GetTouch(0);
                Touch touch1 = Input.GetTouch(1);

                if (touch0.phase == TouchPhase.Moved || touch1.phase == TouchPhase.Moved)
                {

                    // ROTATE
                    Vector3 vector = p2 - p1;
                    // Vector2.Angle has no sign, so the sign of the cross product's z picks the
                    // direction. The globe turns by twice the angle, but the inertia keeps the
                    // single angle.
                    float rotation = Vector2.Angle(m_StartVector, vector);

                    if (rotation != 0)
                    {
                        Vector3 cross = Vector3.Cross(m_StartVector, vector);

                        if (cross.z > 0)
                        {
                            gameObject.transform.Rotate(m_Axis.Value, -rotation * 2, Space.World);
                            m_AngularInertia = -rotation;
                        }
                        else if (cross.z < 0)
                        {
                            gameObject.transform.Rotate(m_Axis.Value, rotation * 2, Space.World);
                            m_AngularInertia = rotation;
                        }

                        m_AngularAxis = m_Axis.Value;
                        m_StartVector = vector;
                        m_Inertia = Vector2.zero;
                    }


                    // ZOOM
                    Vector2 t0 = touch0.position - touch0.deltaPosition;
                    Vector2 t1 = touch1.position - touch1.deltaPosition;

                    float startMagnitude = (t0 - t1).magnitude;

                    float currentMagnitude = (touch0.position - touch1.position).magnitude;

                    // Positive when the fingers move closer, which shrinks the globe. For example,
                    // at scale 8 a spread from 300 to 301 pixels gives diff -1, so x grows by 2 to
                    // 10, within 5 to 13.7.
                    float diff = startMagnitude - currentMagnitude;

                    if (diff != 0)
                    {
                        Vector3 localScale = transform.localScale;

                        localScale.x += -diff * PinchSensitivity;

                        localScale.x = Mathf.Clamp(localScale.x, MIN_ZOOM_DISTANCE, MAX_ZOOM_DISTANCE);
                        localScale.y = localScale.z = localScale.x;
                        transform.localScale = localScale;
                        GlowTransform.localScale = localScale * GlowScalar;
                        m_Inertia = Vector2.zero;
                    }
                }

                // Lifting both fingers together ends the gesture without inertia.
                if (touch0.phase == TouchPhase.Ended && touch1.phase == TouchPhase.Ended)
                {
                    m_AngularInertia = 0;
                    m_Inertia = Vector2.zero;
                }
            }

            if (Input.touchCount == 0 || Input.touchCount > 1)
            {
                m_DragStartPoint = null;
            }

            if (Input.touchCount < 2)
            {
                m_Axis = null;
            }

            // Inertia applies only with no finger down, and twist inertia comes before drag
            // inertia.
            if (Input.touchCount == 0)
            {
                if (m_AngularInertia != 0)
                {
                    gameObject.transform.Rotate(m_AngularAxis, m_AngularInertia, Space.World);
                    // With drag 1 at 60 fps, f is about 0.033, so the twist speed drops by about
                    // 3.3% each frame.
                    float f = drag * 2f * Time.deltaTime;
                    m_AngularInertia = Mathf.Lerp(m_AngularInertia, 0, f);
                }
                else if (m_Inertia.x != 0 || m_Inertia.y != 0)
                {
                    transform.Rotate(Vector3.up, -m_Inertia.x, Space.World);
                    transform.Rotate(Vector3.right, m_Inertia.y, Space.World);

                    float f = drag * Time.deltaTime;

                    m_Inertia = Vector2.Lerp(m_Inertia, Vector3.zero, f);
                }
            }
        }

        /// <summary>
        /// Puts the marker under the globe at the given coordinates. Its height comes from the mesh
        /// bounds, or else the collider bounds, or else 0, and it is pushed outward by half its
        /// scaled height. For example, height 1 with markerScale 0.1 at radius 0.5 gives a
        /// correction of 0.2, so it sits at radius 0.55.
        /// </summary>
        public void AddMarker(GameObject marker, float lat, float lng, float markerScale)
        {
            Vector3 marker_position = Convert(lat,lng);

            var height = 0f;

            if (marker.GetComponent<MeshFilter>() != null)
                height = marker.GetComponent<MeshFilter>().sharedMesh.bounds.size.y;
            else
            if (marker.GetComponent<Collider>() != null)
                height = marker.GetComponent<Collider>().bounds.size.y;

            var scaleCorrection = (height * markerScale) / marker_position.magnitude;


            // With worldPositionStays false, the local position and scale set next are measured in
            // the globe's own space.
            marker.transform.SetParent(transform, false);

            marker.transform.localPosition = marker_position * ( 1 + scaleCorrection * 0.5f );
            marker.transform.localScale = Vector3.one * markerScale;
			
            // Points the marker at the globe's centre, then turns it 90 degrees about its own X
            // axis so its vertical axis lies along the radius.
            marker.transform.LookAt(transform.position);
            marker.transform.Rotate(new Vector3(90, 0, 0), Space.Self);

        }

        /// <summary>
        /// Turns latitude and longitude in degrees into a local point on a sphere of radius 0.5
        /// with Y up. Longitude is shifted by 90 degrees, so (0, 0) gives (0, 0, 0.5) and latitude
        /// 90 gives (0, 0.5, 0).
        /// </summary>
        public Vector3 Convert(float lat, float lng)
        {
            var latRadian = lat * Mathf.Deg2Rad;
            var lngRadian = ( lng + 90 ) * Mathf.Deg2Rad;

            var x = Mathf.Cos(latRadian) * Mathf.Cos(lngRadian);
            var z = Mathf.Sin(latRadian);
            var y = Mathf.Cos(latRadian) * Mathf.Sin(lngRadian);

            // The variable named z holds the vertical part and goes into Y.
            var marker_position = new Vector3(x, z, y) * .5f;

            return marker_position;
        }

        /// <summary>
        /// Casts a ray from the screen point and returns the hit point in the globe's local space.
        /// </summary>
        private Vector3 GetTouchedPoint(Vector3 v)
        {
            RaycastHit hit;

            Physics.Raycast(Camera.main.ScreenPointToRay(v), out hit);

            return transform.InverseTransformPoint(hit.point);
        }
    }
}

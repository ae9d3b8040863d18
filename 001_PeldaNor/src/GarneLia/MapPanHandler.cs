/*
 * Touch controls for an overhead map camera. One finger drags the view across the ground plane y =
 * 0, and two fingers pinch to change the orthographic size within 10 to MaxZoom. Every move goes
 * through SetPosition, which fixes the height at CamHeight and clamps x and z to the
 * BottomLeft–TopRight rectangle.
 */
using UnityEngine;

namespace GarneLia
{
    public class MapPanHandler : MonoBehaviour
    {
        public Camera PanCamera;
        public float ZoomSpeed = 0.5f;
        public float MaxZoom = 30;
        public int CamHeight;

        public Vector2 BottomLeft;
        public Vector2 TopRight;

        private bool _IsDragging;
        private Vector2 _LastPos;
        private Plane _MapPlane = new Plane(Vector3.up, Vector3.zero);
        private Vector3 v3OrgMouse;

        private void Start()
        {
        }

        /// <summary>
        /// Set when a finger lifts out of a pinch, so the next one-finger frame re-anchors the
        /// drag. Without it, the anchor would still be the point from before the pinch and the
        /// camera would jump.
        /// </summary>
        private bool _Coiso;

        private void Update()
        {
            if (Input.touchCount == 1)
            {
                Touch touch = Input.GetTouch(0);

                if ((touch.phase == TouchPhase.Began) || _Coiso)
                {
                    var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    _MapPlane.Raycast(ray, out var enter);
                    // The ground point under the finger, flattened to y 0, becomes the drag anchor
                    // for later Moved frames.
                    v3OrgMouse = ray.GetPoint(enter);
                    v3OrgMouse.y = 0;
                    _Coiso = false;
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    _MapPlane.Raycast(ray, out var enter);
                    Vector3 v3NewMouse = ray.GetPoint(enter);
                    v3NewMouse.y = 0;

                    var t = PanCamera.transform;
                    // Moving the camera by minus the ground delta keeps the anchored point under
                    // the finger. The compound assignment writes the unclamped position first,
                    // then SetPosition overwrites it with the height fixed and x, z clamped.
                    SetPosition(t.position -= (v3NewMouse - v3OrgMouse));
                }
            }
            else if (Input.touchCount == 2)
            {
                Touch firstFingerTouch = Input.GetTouch(0);
                Touch secondFingerTouch = Input.GetTouch(1);
                Vector2 firstFingerTouchPreviousFramePos = firstFingerTouch.position - firstFingerTouch.deltaPosition;
                Vector2 secondFingerTouchPreviousFramePos = secondFingerTouch.position - secondFingerTouch.deltaPosition;

                var prevZoom = (firstFingerTouchPreviousFramePos - secondFingerTouchPreviousFramePos).magnitude;
                var zoom = (firstFingerTouch.position - secondFingerTouch.position).magnitude;
                // Fingers spreading make the delta negative and shrink the size, zooming in.
                // Example: spacing from 200 to 240 pixels with ZoomSpeed 0.5 changes the size by
                // -20, so 25 becomes 5 and is clamped up to 10.
                var zoomDelta = prevZoom - zoom;
                PanCamera.orthographicSize += zoomDelta * ZoomSpeed;
                PanCamera.orthographicSize = Mathf.Clamp(PanCamera.orthographicSize, 10f, MaxZoom);
                if (secondFingerTouch.phase == TouchPhase.Ended || firstFingerTouch.phase == TouchPhase.Ended)
                {
                    _Coiso = true;
                }
            }
        }

        public void Initialize(Vector3 position)
        {
            SetPosition(position);
        }

        private void SetPosition(Vector3 position)
        {
            var newPos = position;
            newPos.y = CamHeight;

            newPos.x = Mathf.Clamp(newPos.x, BottomLeft.x, TopRight.x);
            newPos.z = Mathf.Clamp(newPos.z, BottomLeft.y, TopRight.y);
            PanCamera.transform.position = newPos;
        }

        private void SetPosition(Vector2 delta)
        {
            var newPos = PanCamera.transform.position;
            newPos.y = CamHeight;

            newPos.x = Mathf.Clamp(newPos.x - delta.x, BottomLeft.x, TopRight.x);
            newPos.z = Mathf.Clamp(newPos.z - delta.y, BottomLeft.y, TopRight.y);

            PanCamera.transform.position = newPos;
        }
    }
}

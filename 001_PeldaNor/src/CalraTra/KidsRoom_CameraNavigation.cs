/*
 * Moves one scene camera between camera poses that belong to the room objects. It has two input
 * modes, and five touches or the Space key switch between them. In free look, a drag rotates the
 * camera, a two-finger pinch changes the field of view, and a tap either flies to an object or
 * selects it. In swipe mode, a horizontal drag blends the camera toward a neighbouring waypoint,
 * and on release it flies to the nearest one. Start sorts the waypoints by Index and snaps to the
 * index saved in KidsRoom_Store's persistent data. Every fly-to is a coroutine held in
 * _LerpRoutine: a new move stops the old one, and free-look rotation waits until the field is
 * cleared again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using TaltaZo;
using FluxUnity;
using TMPro;
using MKExternal;

namespace CalraTra
{
    public class KidsRoom_CameraNavigation : MonoBehaviour
    {
        /// <summary>
        /// Mode read by Update each frame; it can be changed at runtime by the five-touch or Space
        /// toggle.
        /// </summary>
        public NavigationMethod NavMethod;
        public enum NavigationMethod
        {
            Free,
            Swipe,
        }

        /// <summary>
        /// Pitch limits in degrees used by ControlMovement: with both at 30, pitch stays within
        /// 0..30 or 330..360 of its wrapped range.
        /// </summary>
        public float BottomAngle = 30;
        public float TopAngle = 30;
        /// <summary>
        /// Field-of-view clamp range for pinch zoom; fly-to animations ignore it and end at 50.
        /// </summary>
        public float ZoomMin = 40;
        public float ZoomMax = 80;

        /// <summary>
        /// Every navigable object in the room; SetupWaypoints orders them into _Waypoints and
        /// OnClick matches tapped colliders against them.
        /// </summary>
        public List<KidsRoom_Object> Objects;

        public GameObject CameraGO;
        public AnimationCurve Curve;
        public AudioSource AudioSource;
        public AudioClip FocusClip;

        // Swipe waypoints
        private List<KidsRoom_Object> _Waypoints = new List<KidsRoom_Object>();
        /// <summary>
        /// Waypoint last targeted, set as soon as a move starts rather than when it ends.
        /// </summary>
        private int _CurrentWaypoint;
        /// <summary>
        /// Running LerpToWaypoint coroutine, or null once it has finished.
        /// </summary>
        private Coroutine _LerpRoutine;
        /// <summary>
        /// True while a swipe has a chosen target; cleared on release or when the drag reverses
        /// direction, which makes the next frame pick a new target.
        /// </summary>
        private bool _WasDragging = false;
        private Transform _DragOrigin;
        private Transform _DragDestiny;
        private Vector3 _DragInitMove;
        private Vector3 _DragEndMove;
        private Vector3 _DragInitRotation;
        /// <summary>
        /// True when the current swipe heads to the previous waypoint (drag to the right), false
        /// when it heads to the next.
        /// </summary>
        private bool _DragDirection;
        private Vector3 _SwipeStart;


        Vector3 _FirstPoint;
        Vector3 _SecondPoint;
        private float _XAngle;
        private float _YAngle;
        private float _XAngTemp;
        private float _YAngTemp;
        private float _PerspectiveZoomSpeed = 0.1f;
        private Camera _Camera;
        private Transform _CameraTransform;
        private bool _IsPinching;
        private bool _HasStartedMovement;

        /// <summary>
        /// Latches the mode toggle so one five-finger touch or Space press switches mode once; it
        /// resets only when no touches remain.
        /// </summary>
        private bool _TempTouchFlag;

        void Start()
        {
            Screen.sleepTimeout = 0;

            SetupWaypoints();

            _Camera = CameraGO.GetComponent<Camera>();
            _CameraTransform = CameraGO.GetComponent<Transform>();

            // Requires at least one waypoint; the camera starts on the first one and SetWaypoint
            // below may replace that pose.
            CameraGO.transform.rotation = _Waypoints[0].CameraView.transform.rotation;
            CameraGO.transform.position = _Waypoints[0].CameraView.transform.position;

            _FirstPoint = new Vector3(0, 0, 0);
            _SecondPoint = new Vector3(0, 0, 0);
            _YAngle = -_CameraTransform.rotation.eulerAngles.y;
            _XAngle = -_CameraTransform.rotation.eulerAngles.x;

            // On first run there is no save file, so the default area's index is written first and
            // then read back below.
            if (!KidsRoom_Store.Instance.PersistentData.ExistsInDisk)
            {
                SaveDefaultNavigationPosition();
            }

            SetWaypoint(KidsRoom_Store.Instance.PersistentData.LastNavigationIndex);
        }

        void Update()
        {

            if (NavMethod == NavigationMethod.Free)
            { 
                // Rotation stays blocked after a pinch until every finger has lifted, so the
                // leftover finger does not jerk the view.
                if (Input.touchCount == 0)
                {
                    _IsPinching = false;
                }

                if (Input.touchCount == 2)
                {
                    ControlZoom();
                }
                else
                {
                    // A click takes priority over rotation for that frame.
                    if (InputManager.click) // If we clicked on a navigable game object
                    {
                        OnClick();
                    }
                    else
                    {
                        ControlMovement();
                    }
                }
            }
            else
            {
                // Swipe offsets are measured from where the press began, not frame to frame.
                if (Input.GetMouseButtonDown(0))
                {
                    _SwipeStart = Input.mousePosition;
                }

                if (InputManager.dragHorizontal)
                {
                    DragLerp(Input.mousePosition - _SwipeStart);
                }
                else if (_WasDragging)
                {
                    DragEnd();
                    // _WasDragging is true here, so the toggle clears it and the next drag starts
                    // fresh.
                    _WasDragging = !_WasDragging;
                }
            }

            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                GoToNextWaypoint();
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                GoToPreviousWaypoint();
            }

            if (!_TempTouchFlag)
            {
                if (Input.touchCount == 5 || Input.GetKeyDown(KeyCode.Space))
                {
                    if (NavMethod == NavigationMethod.Free)
                    {
                        NavMethod = NavigationMethod.Swipe;
                    }
                    else
                    {
                        NavMethod = NavigationMethod.Free;
                    }
                    _TempTouchFlag = true;
                    // Returning skips the flag reset below in the same frame, where touchCount is
                    // still nonzero anyway.
                    return;
                }
            }

            if (Input.touchCount == 0)
            {
                _TempTouchFlag = false;
            }

        }
        /// <summary>
        /// Repeated selection pass: each round keeps the object with the smallest Index strictly
        /// greater than the last one added. For example, Indexes 3, 1, 2 give rounds picking 1,
        /// then 2, then 3, and a fourth round finds nothing and stops. With duplicate Index values
        /// only the earliest such object in Objects is added, and an Index of int.MinValue is never
        /// added.
        /// </summary>
        private void SetupWaypoints()
        {
            _Waypoints.Clear();

            int max = int.MaxValue;
            int min = int.MinValue;
            int closest = -1;

            bool enterLoop = false;

            do
            {
                for (int i = 0; i < Objects.Count; i++)
                {
                    if (Objects[i].Index < max && Objects[i].Index > min)
                    {
                        closest = i;
                        max = Objects[i].Index;
                    }
                }

                if (closest >= 0)
                {
                    _Waypoints.Add(Objects[closest]);
                    min = Objects[closest].Index;
                    max = int.MaxValue;
                    closest = -1;
                    enterLoop = true;
                }
                else
                {
                    enterLoop = false;
                }

            } while (enterLoop);
        }

        /// <summary>
        /// Blends pose linearly from the swipe's starting pose toward one neighbour. alpha is the
        /// horizontal drag as a share of screen width: 540 px on a 1080 px screen gives 0.5,
        /// halfway, and anything past a full width stays at 1.
        /// </summary>
        private void DragLerp(Vector3 dragDelta)
        {
            float delta = dragDelta.x;

            float alpha = Mathf.Abs(delta) / Screen.width;

            if (alpha > 1)
            {
                alpha = 1;
            }

            // First frame of a swipe: picks the target from the waypoint nearest the camera,
            // records the start pose, and stops any fly-to so the two do not fight over the
            // transform.
            if (!_WasDragging)
            {
                int closestIndex = GetClosestIndex();
                int destinyIndex = (closestIndex + 1) % _Waypoints.Count;

                _DragOrigin = CameraGO.transform;
                _DragInitRotation = CameraGO.transform.rotation.eulerAngles;
                _DragDestiny = _Waypoints[destinyIndex].CameraView.transform;

                // A rightward or zero drag goes to the previous waypoint, wrapping from 0 to the
                // last; a leftward drag keeps the next one, wrapping from the last to 0.
                if (delta >= 0)
                {
                    destinyIndex = closestIndex - 1;
                    if (destinyIndex < 0)
                    {
                        destinyIndex = _Waypoints.Count - 1;
                    }
                    _DragDestiny = _Waypoints[destinyIndex].CameraView.transform;
                    _DragDirection = true;
                }
                else
                {
                    _DragDirection = false;
                }

                _DragInitMove = _DragOrigin.position;
                _DragEndMove = _DragDestiny.position - _DragInitMove;

                if(_LerpRoutine != null)
                {
                    StopCoroutine(_LerpRoutine);
                }

                _WasDragging = true;
            }
            else
            {
                // A drag that crosses back past its start flips sign; clearing the flag makes the
                // next frame re-initialise from the current pose toward the other neighbour.
                if (delta >= 0)
                {
                    if (!_DragDirection)
                    {
                        _WasDragging = false;
                    }
                }
                else
                {
                    if (_DragDirection)
                    {
                        _WasDragging = false;
                    }
                }
            }

            CameraGO.transform.rotation = Quaternion.Lerp(Quaternion.Euler(_DragInitRotation), _DragDestiny.rotation, alpha);
            CameraGO.transform.position = _DragInitMove + alpha * _DragEndMove;
        }

        /// <summary>
        /// On release, picks whichever of the current, previous and next waypoints (wrapped) is
        /// strictly nearest the camera and flies there. Neighbours are relative to
        /// _CurrentWaypoint, which the drag itself never changes. If no distance is strictly
        /// smallest, next stays 0.
        /// </summary>
        private void DragEnd()
        {
            int prevIndex = _CurrentWaypoint - 1;
            int nextIndex = _CurrentWaypoint + 1;

            if(prevIndex < 0)
            {
                prevIndex = _Waypoints.Count - 1;
            }

            if(nextIndex >= _Waypoints.Count)
            {
                nextIndex = 0;
            }

            float prevDist = Mathf.Abs(Vector3.Distance(_Waypoints[prevIndex].CameraView.transform.position, CameraGO.transform.position));
            float nextDist = Mathf.Abs(Vector3.Distance(_Waypoints[nextIndex].CameraView.transform.position, CameraGO.transform.position));
            float currDist = Mathf.Abs(Vector3.Distance(_Waypoints[_CurrentWaypoint].CameraView.transform.position, CameraGO.transform.position));

            int next = 0;

            if(currDist < nextDist && currDist < prevDist)
            {
                next = _CurrentWaypoint;
            }

            if (prevDist < nextDist && prevDist < currDist)
            {
                next = prevIndex;
            }
            
            if (nextDist < prevDist && nextDist < currDist)
            {
                next = nextIndex;
            }

            GoToWaypoint(next);
        }

        /// <summary>
        /// Pinch zoom: the change in finger spacing since last frame, times 0.1, is added to the
        /// field of view. Fingers moving from 300 px to 200 px apart give +10 degrees (a wider
        /// view), then the result is clamped to ZoomMin..ZoomMax.
        /// </summary>
        private void ControlZoom()
        {
            Touch firstTouch = Input.GetTouch(0);
            Touch secondTouch = Input.GetTouch(1);

            Vector2 firstTouchPrevPos = firstTouch.position - firstTouch.deltaPosition;
            Vector2 secondTouchPrevPos = secondTouch.position - secondTouch.deltaPosition;

            float prevMagnitude = (firstTouchPrevPos - secondTouchPrevPos).magnitude;
            float currentMagnitude = (firstTouch.position - secondTouch.position).magnitude;

            float difference = prevMagnitude - currentMagnitude;

            _Camera.fieldOfView += difference * _PerspectiveZoomSpeed;
            _Camera.fieldOfView = Mathf.Clamp(_Camera.fieldOfView, ZoomMin, ZoomMax);

            _IsPinching = true;
        }

        /// <summary>
        /// Drag-to-look in free mode. The angles are the negated Euler angles captured at press
        /// time, so each frame's rotation is absolute from the press point rather than accumulated.
        /// </summary>
        private void ControlMovement()
        {
            if (_IsPinching || _LerpRoutine != null)
            {
                return;
            }

            if (Input.GetMouseButtonUp(0))
            {
                _HasStartedMovement = false;
            }

            if (Input.GetMouseButtonDown(0))
            {
                _FirstPoint = Input.mousePosition;
                _XAngTemp = -_CameraTransform.rotation.eulerAngles.y;
                _YAngTemp = -_CameraTransform.rotation.eulerAngles.x;
                _HasStartedMovement = true;
            }
            else
            {
                if (Input.GetMouseButton(0) && _HasStartedMovement)
                {
                    _SecondPoint = Input.mousePosition;

                    // A full screen height of vertical drag equals 90 degrees of pitch; the result
                    // is wrapped into 0..360.
                    _YAngle = _YAngTemp - (_SecondPoint.y - _FirstPoint.y) * 90 / Screen.height;

                    if (_YAngle < 0)
                        _YAngle = _YAngle + 360;
                    if (_YAngle > 360)
                        _YAngle = _YAngle - 360;

                    // When pitch lies between 90 and 270 the horizontal direction is inverted; a
                    // full screen width equals 180 degrees of yaw.
                    if (_YAngle > 90 && _YAngle < 270)
                        _XAngle = _XAngTemp - (_SecondPoint.x - _FirstPoint.x) * 180 / Screen.width;
                    else
                        _XAngle = _XAngTemp + (_SecondPoint.x - _FirstPoint.x) * 180 / Screen.width;

                    if (_XAngle < 0)
                        _XAngle = _XAngle + 360;
                    if (_XAngle > 360)
                        _XAngle = _XAngle - 360;

                    // Bottom limit
                    if (_YAngle > BottomAngle && _YAngle < 250)
                        _YAngle = BottomAngle;

                    // Top limit
                    if (_YAngle < (360 - TopAngle) && _YAngle > 150)
                        _YAngle = (360 - TopAngle);

                    _CameraTransform.rotation = Quaternion.Euler(-_YAngle, -_XAngle, 0);
                }
            }
        }

        /// <summary>
        /// Stores the index of the first waypoint whose area is MagicPaint, or 0 if none has it,
        /// and saves it to disk.
        /// </summary>
        public void SaveDefaultNavigationPosition()
        {
            int index = GetNavigationIndexByArea(KidsRoom_Area.MagicPaint);

            // If not found, set camera to first waypoint
            if (index == -1)
            {
                index = 0;
            }

            KidsRoom_Store.Instance.PersistentData.SetNavigationIndex(index);
            KidsRoom_Store.Instance.PersistentData.Save();
        }

        /// <summary>
        /// Steps forward with wraparound from the last waypoint to 0, animated.
        /// </summary>
        public void GoToNextWaypoint()
        {
            _CurrentWaypoint = (_CurrentWaypoint + 1) % _Waypoints.Count;
            GoToWaypoint(_CurrentWaypoint);
        }

        public void GoToPreviousWaypoint()
        {
            _CurrentWaypoint--;
            if (_CurrentWaypoint < 0)
            {
                _CurrentWaypoint = _Waypoints.Count - 1;
            }
            GoToWaypoint(_CurrentWaypoint);
        }

        /// <summary>
        /// Out-of-range indices are ignored. _CurrentWaypoint takes the target at once, so clicks
        /// during the flight already compare against the destination.
        /// </summary>
        private void GoToWaypoint(int nextIndex)
        {
            if (nextIndex < 0 || nextIndex >= _Waypoints.Count)
            {
                return;
            }

            if (_LerpRoutine != null)
            {
                StopCoroutine(_LerpRoutine);
            }

            _LerpRoutine = StartCoroutine(LerpToWaypoint(nextIndex));

            _CurrentWaypoint = nextIndex;
        }

        /// <summary>
        /// Instant snap with no animation. An out-of-range saved index leaves the camera where
        /// Start put it, with _CurrentWaypoint still 0.
        /// </summary>
        private void SetWaypoint(int waypoint)
        {
            if (waypoint < 0 || waypoint >= _Waypoints.Count)
            {
                return;
            }

            if (_LerpRoutine != null)
            {
                StopCoroutine(_LerpRoutine);
            }

            Transform destiny = _Waypoints[waypoint].CameraView.transform;

            CameraGO.transform.rotation = destiny.rotation;
            CameraGO.transform.position = destiny.position;

            _CurrentWaypoint = waypoint;
        }

        private int GetNavigationIndexByArea(KidsRoom_Area area)
        {
            for (int i = 0; i < _Waypoints.Count; i++)
            {
                if (_Waypoints[i].KidsRoomArea == area)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Runs 1.5 seconds: progress rises by deltaTime / 1.5 per frame, and position and field of
        /// view follow Curve from their captured start values toward the waypoint and 50. At the
        /// end it plays FocusClip, sets the field of view to exactly 50, and clears _LerpRoutine so
        /// free look works again.
        /// </summary>
        private IEnumerator LerpToWaypoint(int index)
        {
            // Drops any half-started drag so it does not resume from stale press angles after the
            // flight.
            _HasStartedMovement = false;

            Transform origin = CameraGO.transform;
            Transform destiny = _Waypoints[index].CameraView.transform;

            float progress = 0;
            float animationTime = 1.5f;

            Vector3 initMove = origin.position;
            Vector3 deltaMove = destiny.position - initMove;

            float initFOV = _Camera.fieldOfView;
            float deltaFOV = 50 - initFOV;

            while (progress < 1)
            {
                // origin is the camera's own transform, so each frame moves a further progress / 3
                // share of the rotation still remaining, rather than following Curve.
                CameraGO.transform.rotation = Quaternion.Lerp(origin.rotation, destiny.rotation, progress / (animationTime * 2));
                CameraGO.transform.position = initMove + Curve.Evaluate(progress) * deltaMove;

                _Camera.fieldOfView = initFOV + Curve.Evaluate(progress) * deltaFOV;

                progress += Time.deltaTime / animationTime;
                yield return null;
            }

            AudioSource.PlayOneShot(FocusClip);
            _Camera.fieldOfView = 50;
            _LerpRoutine = null;
        }

        /// <summary>
        /// A hit on a drawing opens it and ends the click. Otherwise the hit collider is matched to
        /// room objects and mapped to a waypoint through CameraView. Tapping the object of the
        /// waypoint already targeted dispatches KidsRoom_ObjectSelected, which the store saves and
        /// tracks; tapping any other object flies to it.
        /// </summary>
        private void OnClick()
        {
            RaycastHit hit;
            if(Physics.Raycast(_Camera.ScreenPointToRay(InputManager.position), out hit))
            {
                KidsRoom_Drawing drawing = hit.transform.gameObject.GetComponent<KidsRoom_Drawing>();
                if(drawing != null)
                {
                    drawing.Open();
                    return;
                }

                Collider clickCollider = hit.transform.gameObject.GetComponent<Collider>();
                // The loop does not stop at a match, so every object sharing the hit collider is
                // handled.
                for(int i = 0; i < Objects.Count; i++)
                {
                    if (Objects[i].Collider == clickCollider)
                    {
                        int waypointIndex = GetWaypointObjectIndex(Objects[i]);
                        if(waypointIndex >= 0)
                        {
                            if(_CurrentWaypoint == waypointIndex)
                            {
                                KidsRoom_Dispatcher.Instance.Dispatch(new KidsRoom_ObjectSelected()
                                {
                                    Area = Objects[i].KidsRoomArea,
                                    NavigationIndex = waypointIndex
                                });
                            }
                            else
                            {
                                GoToWaypoint(waypointIndex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nearest waypoint by straight-line distance to the camera; ties keep the lower index, and
        /// an empty list gives 0.
        /// </summary>
        private int GetClosestIndex()
        {
            int index = 0;
            float minDist = float.MaxValue;
            float currDist;

            for (int i = 0; i < _Waypoints.Count; i++)
            {
                currDist = Mathf.Abs(Vector3.Distance(_Waypoints[i].CameraView.transform.position, CameraGO.transform.position));
                if(currDist < minDist)
                {
                    minDist = currDist;
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Matches on the CameraView reference, so an object left out of _Waypoints by a duplicate
        /// Index still resolves when it shares a CameraView; returns -1 when nothing matches.
        /// </summary>
        private int GetWaypointObjectIndex(KidsRoom_Object obj)
        {
            for(int i = 0; i < _Waypoints.Count; i++)
            {
                if(_Waypoints[i].CameraView == obj.CameraView)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}

/*
 * Moves a camera around a planet by keeping a two-value geo position and converting it to a world
 * position through the planet renderer whenever it changes. The camera then faces the planet, with
 * its up vector pointing at the north-pole transform. It registers with the planet store in Start
 * and reacts to store events in Refresh. A new game plays a route cutscene, then moves to the
 * current waypoint, then enables navigation; a resumed game skips the cutscene. While navigation
 * is on, LateUpdate turns scroll-rect velocity into geo movement, or a two-finger pinch into a
 * zoom offset on a correction child.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FluxUnity;

namespace Cynero.MK.Planet
{
    public class CameraController : FluxBaseRenderer
    {
        /// <summary>
        /// Its velocity drives ProcessInput, and its GameObject is active only while navigation is
        /// allowed.
        /// </summary>
        [SerializeField] private PlanetNavigationScrollRect m_NavigationRect;
        [SerializeField] private PlanetRenderer m_PlanetRenderer;

        public float MovementSmooth = 2f;
        public float WorldTourSpeed = 3f;

        public float ZoomSpeed = 20.0f;     //Speed at which camera zooms in and out.

        [SerializeField] private Transform m_Target;
        [SerializeField] private Transform m_NorthPole;
        [SerializeField] private Transform m_CameraCorrection;
        [SerializeField] private AnimationCurve m_GlobeSpeedCurve;

        /// <summary>
        /// Converts scroll velocity into geo units per frame, with no deltaTime scaling; at 0.05, a
        /// velocity of (100, 0) lowers y by 5 each frame.
        /// </summary>
        [SerializeField] private float m_SpeedFactor = 0.05f;
        /// <summary>
        /// World units per second for the cutscene's first approach to m_Route[0].
        /// </summary>
        [SerializeField] private float m_InitialAnimSpeed = 4f;

        /// <summary>
        /// During navigation, x is clamped to ±70 and y is wrapped into ±180.
        /// </summary>
        private Vector2 m_GeoPosition;

        private bool m_AllowNavigation = false;

        /// <summary>
        /// Cutscene stops 120 apart in y at x 25, ending at the first stop again so the tour closes
        /// the loop.
        /// </summary>
        private readonly Vector2[] m_Route = {
        new Vector2(25f, 000f),
        new Vector2(25f, 120f),
        new Vector2(25f, 240f),
        new Vector2(25f, 000f)};

        /// <summary>
        /// True while MoveArroundTheGlobe runs; LateUpdate skips target following while it is set.
        /// </summary>
        private bool m_CutsceneMode;
        private int m_CutsceneIndex;
        /// <summary>
        /// Zoom amount kept in 0..1, used to scale s_ZoomTarget.
        /// </summary>
        private float m_CurrentZoom;

        [SerializeField] private Animator _MascotAnimator;

        private Vector2 _StartGeoLocation = Vector2.zero;

        private const float REFERENCE_DPI = 200.0f;
        private const string ANIM_STATE = "Standby";

        /// <summary>
        /// Remembers whether the last navigation frame was a pinch or a scroll.
        /// </summary>
        private CameraState m_CurrentNavState;

        private PlanetStore _Store;
        private bool _Unregistered;

        /// <summary>
        /// Used only when navigation is off and no cutscene runs; LateUpdate then snaps the camera
        /// to m_Target each frame.
        /// </summary>
        public bool FollowTarget { private get; set; }

        /// <summary>
        /// Pinch sensitivity scale sqrt(200)/sqrt(dpi); at 800 dpi it is 0.5. When Screen.dpi
        /// reports 0 (unknown), it stays 1.
        /// </summary>
        private static float ScalingFactor
        {
            get
            {
                var resolutionFactor = 1f;
                if (Screen.dpi > 0)
                {
                    resolutionFactor = Mathf.Sqrt(REFERENCE_DPI) / Mathf.Sqrt(Screen.dpi);
                }
                return resolutionFactor;
            }
        }

        /// <summary>
        /// The flag makes unregistering happen at most once.
        /// </summary>
        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                _Unregistered = true;

                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }

        private void Start()
        {
            // Refresh reads _Store, so it depends on this registration having run first.
            _Store = PlanetStore.Instance;
            _Store.RegisterObserver(this);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is PlanetInitialize)
            {
                if (_Store.CurrentUiState == PlanetUIState.Branch)
                {
                    Debug.LogError("CameraController has been Initialized");
                    Initialize(_Store.GetSegmentData(_Store.Database.CurrentWp).PointA, 1f);
                }
            }
            else
            if (refreshEvent is PlanetChangeStateEvt)
            {
                if (_Store.CurrentUiState == PlanetUIState.Planet)
                {
                    var curSegment = _Store.GetSegmentData(_Store.Database.CurrentWp);

                    if (_Store.CurrentGameState == PlanetGameState.NewGame)
                    {
                        _StartGeoLocation = _Store.GetCountryGeoLocation();
                        // Chooses the route waypoint nearest the country location, stores it as
                        // both current and start waypoint, then rereads that waypoint's segment.
                        _Store.Database.CurrentWp = _Store.Database.StartWp = FindClosestGeoLocationInRoute();
                        curSegment = _Store.GetSegmentData(_Store.Database.CurrentWp);

                        // Order: wait 0.25 s, play the globe tour, then start the move to PointA.
                        // The zoom-in and mascot flag are set as soon as the tour ends, while the
                        // buttons, navigation and continent action wait for the move to finish.
                        ShowGlobleCutscene(0.25f, () =>
                                                {
                                                    MoveToTargetPosition(curSegment.PointA, () =>
                                                                {

                                                                    FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetShowButtonsAct());
                                                                    EnableNavigation(curSegment.PointA);
                                                                    FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetChangedContinentAct { Continent = curSegment.Continent });
                                                                }
                                                          );
                                                    m_PlanetRenderer.ZoomIn();
                                                    _MascotAnimator.SetBool(ANIM_STATE, false);
                                                }
                                                );
                    }
                    else if (_Store.CurrentGameState == PlanetGameState.Resume)
                    {
                        // No tour here; the zoom-in starts only after arrival and is handed the
                        // callback that shows buttons and enables navigation.
                        MoveToTargetPosition(curSegment.PointA, () =>
                                                             {
                                                                 m_PlanetRenderer.ZoomIn(() =>
                                                                {
                                                                    FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetShowButtonsAct());
                                                                    EnableNavigation(curSegment.PointA);
                                                                    FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetChangedContinentAct { Continent = curSegment.Continent });
                                                                 });
                                                                 _MascotAnimator.SetBool(ANIM_STATE, false);

                                                             }
                                                       );
                    }
                }
                else if (_Store.CurrentUiState == PlanetUIState.Question)
                {
                    if (_Store.CurrentGameState == PlanetGameState.Question)
                    {
                        // Navigation is turned off first, otherwise ProcessInput would rewrite the
                        // position every LateUpdate while the move coroutine runs.
                        DisableNavigation();
                        MoveToTargetPosition(_Store.GetSegmentData(_Store.Database.CurrentWp).PointA);
                    }
                }
            }
            else
            if (refreshEvent is PlanetStopReachedEvt)
            {
                // Reaching the start waypoint neither pins the position nor saves progress.
                if (_Store.Database.CurrentWp != _Store.Database.StartWp)
                {
                    SetFixedPosition(_Store.GetSegmentData(_Store.Database.CurrentWp).PointA);

                    _Store.HandleProgressSaving();
                }
            }
            else
            if (refreshEvent is PlanetRestartGameEvt)
            {
                _MascotAnimator.SetBool(ANIM_STATE, false);
                var curSegment = _Store.GetSegmentData(_Store.Database.CurrentWp);
                // SetFixedPosition sets only the geo value; the transform follows on the next
                // LateUpdate because navigation is enabled right after.
                SetFixedPosition(curSegment.PointA);
                EnableNavigation(curSegment.PointA);
                FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetChangedContinentAct { Continent = curSegment.Continent, InGame = true });
            }
        }

        /// <summary>
        /// Linear scan by straight-line distance on raw geo pairs, with no wrap at ±180. Only a
        /// strictly shorter distance replaces the best, so ties keep the earlier route entry.
        /// </summary>
        private int FindClosestGeoLocationInRoute()
        {
            PlanetRouteSegmentData closestLocation = _Store.PlanetSaveData.PlanetRoute[0];
            float shortestDistance = float.MaxValue;
            foreach (var geoLocation in _Store.PlanetSaveData.PlanetRoute)
            {
                float distance = Vector2.Distance(_StartGeoLocation, geoLocation.PointA);
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    closestLocation = geoLocation;
                }
            }
            
            return closestLocation.Id;
        }

        /// <summary>
        /// Exactly two touches means pinch zoom, and any other count means scroll input. Rotation
        /// is recomputed every frame in every mode, including cutscenes.
        /// </summary>
        private void LateUpdate()
        {
            if (m_AllowNavigation)
            {
                if (Input.touchCount == 2)
                {
                    ProcessZoom();
                }
                else
                {
                    ProcessInput();
                }
            }
            else if (!m_CutsceneMode && FollowTarget)
            {
                transform.position = m_Target.position;
            }
            UpdateRotation();
        }

        public void ResetZoom()
        {
            // Zeroes both the stored amount and the applied offset, so the next pinch starts from
            // no zoom.
            m_CurrentZoom = 0.0f;
            m_CameraCorrection.localPosition = Vector3.zero;
        }

        public void Initialize(Vector2 pos, float altitude)
        {
            transform.position = m_PlanetRenderer.ConvertGeoPositionToWorld(pos, altitude);
            m_GeoPosition = pos;
        }

        public void EnableNavigation(Vector2 startPosition)
        {
            m_GeoPosition = startPosition;
            m_AllowNavigation = true;
            m_NavigationRect.gameObject.SetActive(true);
        }

        public void DisableNavigation()
        {
            m_AllowNavigation = false;
            m_NavigationRect.gameObject.SetActive(false);
        }

        public void SetFixedPosition(Vector2 geoPos)
        {
            m_GeoPosition = geoPos;
        }

        public void MoveToTargetPosition(Vector2 geoPos, UnityEngine.Events.UnityAction callback = null)
        {
            StartCoroutine(MoveToPosition(geoPos, callback));
        }

        public void ShowGlobleCutscene(float time, UnityEngine.Events.UnityAction callback = null)
        {
            StartCoroutine(MoveArroundTheGlobe(time, callback));
        }

        private void ProcessInput()
        {
            // The first scroll frame after a pinch drops any velocity the scroll rect picked up
            // during the pinch.
            if (m_CurrentNavState == CameraState.Zoom)
                m_NavigationRect.velocity = Vector2.zero;


            m_CurrentNavState = CameraState.Scroll;

            var vel = m_NavigationRect.velocity * m_SpeedFactor;

            // Axes are crossed: vertical velocity changes x and horizontal velocity changes y,
            // both subtracted.
            m_GeoPosition = new Vector2(m_GeoPosition.x - vel.y, m_GeoPosition.y - vel.x);

            m_GeoPosition.x = Mathf.Clamp(m_GeoPosition.x, -70, 70);

            // A single add or subtract keeps y in ±180 as long as one frame moves less than 360;
            // for example, 185 becomes -175.
            if (m_GeoPosition.y < -180) m_GeoPosition.y += 360;

            if (m_GeoPosition.y > 180) m_GeoPosition.y -= 360;

            // Navigation always uses altitude 0, while the cutscene uses 0.6.
            transform.position = m_PlanetRenderer.ConvertGeoPositionToWorld(m_GeoPosition, 0);

        }

        private void ProcessZoom()
        {
            m_CurrentNavState = CameraState.Zoom;

            m_NavigationRect.velocity = Vector2.zero;
            var touchOne = Input.GetTouch(0);
            var touchTwo = Input.GetTouch(1);

            // Last frame's finger positions are rebuilt from each touch's delta.
            var previousTouchOne = touchOne.position - touchOne.deltaPosition;
            var previousTouchTwo = touchTwo.position - touchTwo.deltaPosition;

            float previousTouchDelta = (previousTouchOne - previousTouchTwo).magnitude;
            float touchDelta = (touchOne.position - touchTwo.position).magnitude;

            // Positive when the fingers move closer. At scaling 1, a gap shrinking from 300 to 250
            // px gives 0.5, and 100 px or more clamps to 1.
            float factor = Mathf.Clamp(((previousTouchDelta - touchDelta) / (100 * ScalingFactor)), -1, 1);
            
            // With ZoomSpeed 20 and factor 1 at 60 fps, zoom rises by about 0.33 per frame,
            // reaching full zoom in three frames.
            m_CurrentZoom += factor * Time.deltaTime * ZoomSpeed;
            m_CurrentZoom = Mathf.Clamp(m_CurrentZoom, 0, 1);

            // The offset goes on the correction child, so ProcessInput's writes to this transform
            // leave the zoom intact.
            m_CameraCorrection.localPosition = s_ZoomTarget * m_CurrentZoom;
        }

        /// <summary>
        /// Correction-child offset at full zoom (m_CurrentZoom = 1).
        /// </summary>
        private static readonly Vector3 s_ZoomTarget = new Vector3(1.5f, -8f, -3f);
       
        private void UpdateRotation()
        {
            var lookDirection = (m_PlanetRenderer.transform.position - transform.position).normalized;
            // Up is taken toward the north-pole object, so the pole stays at the top of the view.
            var upDirection = (m_NorthPole.position - transform.position).normalized;
            transform.rotation = Quaternion.LookRotation(lookDirection, upDirection);
        }

        private IEnumerator MoveArroundTheGlobe(float timeToWait, UnityEngine.Events.UnityAction callback = null)
        {
            m_CutsceneMode = true;
            m_CutsceneIndex = 0;

            // The exact-equality loop ends because MoveTowards returns the target itself once it
            // is within one step.
            yield return new WaitForSeconds(timeToWait);

            var moveFinalPos = m_PlanetRenderer.ConvertGeoPositionToWorld(m_Route[0], 0.6f);

            while (transform.position != moveFinalPos)
            {
                transform.position = Vector3.MoveTowards(transform.position, moveFinalPos, m_InitialAnimSpeed * Time.deltaTime);
                yield return null;
            }

            // Set actual position.
            m_GeoPosition = m_Route[0];
            // Re-snaps through the geo value so m_GeoPosition and the transform agree before the
            // tour.
            transform.position = m_PlanetRenderer.ConvertGeoPositionToWorld(m_GeoPosition, 0.6f);

            while (m_CutsceneIndex < m_Route.Length)
            {
                var targetPosition = m_Route[m_CutsceneIndex];
                var initialDistance = Vector2.Distance(m_GeoPosition, targetPosition);

                var distance = initialDistance;

                // The geo pair is treated as Euler angles, so RotateTowards steps along a rotation
                // rather than straight in geo space.
                var finalRot = Quaternion.Euler(m_Route[m_CutsceneIndex]);

                while (distance > 0.05f)
                {
                    var currentRot = Quaternion.Euler(m_GeoPosition);
                    // eulerAngles.y lies in 0..360, so the curve input is 0..1; for example, y 120
                    // gives 0.333. The curve result is degrees per second.
                    var normalDegreeFactor = currentRot.eulerAngles.y / 360f;
                    float moveSpeed = m_GlobeSpeedCurve.Evaluate(normalDegreeFactor);

                    var intRot = Quaternion.RotateTowards(currentRot, finalRot, Time.deltaTime * moveSpeed).eulerAngles;

                    // Read back from eulerAngles, values fall in 0..360, so y may read 240 where a
                    // route used -120. The cast drops z.
                    var refinedRot = (Vector2)intRot;
                    m_GeoPosition = refinedRot;

                    transform.position = m_PlanetRenderer.ConvertGeoPositionToWorld(m_GeoPosition, 0.6f);

                    distance = Vector2.Distance(m_GeoPosition, targetPosition);
                    yield return null;
                }
                m_CutsceneIndex++;
                yield return null;
            }

            // The callback runs while m_CutsceneMode is still true; it clears only after the
            // callback returns.
            if (callback != null) callback();
            m_CutsceneMode = false;
        }

        private IEnumerator MoveToPosition(Vector2 target, UnityEngine.Events.UnityAction callback = null)
        {
            //What the code is doing here is to move the transform until it matches the destination
            var targetPosition = m_PlanetRenderer.ConvertGeoPositionToWorld(target, 0f);
            // Moves at MovementSmooth world units per second; the geo value is updated only on
            // arrival.
            while (transform.position != targetPosition)
            {
                transform.position = Vector3.MoveTowards(transform.position, targetPosition, MovementSmooth * Time.deltaTime);
                yield return null;
            }

            m_GeoPosition = target;

            if (callback != null) callback();
        }
    }

    /// <summary>
    /// Type argument for the FluxDispatcher&lt;PlanetDispatcher&gt;.Instance calls that send planet
    /// actions.
    /// </summary>
    public class PlanetDispatcher : FluxDispatcher<PlanetDispatcher>
    {

    }
}

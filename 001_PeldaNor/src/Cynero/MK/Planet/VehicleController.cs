/*
 * Drives the player's vehicle along a route segment on the planet surface and reacts to store
 * events. Initialize places the vehicle at the segment's first waypoint. MoveToNextStop runs a
 * coroutine that builds a speed curve, waits and picks the car, boat or airplane. It then steps
 * through the waypoints frame by frame, with speed taken from the curve by distance travelled.
 * When the last waypoint is reached, the camera is released, the animation and audio stop and
 * PlanetStopReached is dispatched. The vehicle kind, the waypoint index and the reached flag are
 * shared between the coroutine and the per-frame movement methods.
 */
using System;
using System.Collections;
using System.Linq;
using FluxUnity;
using UnityEngine;

namespace Cynero.MK.Planet
{
    public class VehicleController : FluxBaseRenderer
    {
        /// <summary>
        /// Replaced by CreateSpeedCurve for each trip; x is the distance travelled in world units,
        /// and y is a speed factor from 0.1 up to 1.
        /// </summary>
        public AnimationCurve SpeedCurve;
    
        public float CarTopSpeed = 0.5f;
        public float BoatTopSpeed = 0.3f;
        public float AirPlaneTopSpeed = 0.9f;
        /// <summary>
        /// Fraction of the segment's total distance at which the vehicle reaches its top speed.
        /// </summary>
        [Range(0,1)] public float CarTopSpeedAtTime = 0.4f;
        [Range(0,1)] public float BoatTopSpeedAt = 0.5f;
        [Range(0,1)] public float AirplaneTopSpeedAt = 0.33f;
    
        [SerializeField] private CameraController	m_CameraController;
        [SerializeField] private PlanetRenderer     m_PlanetRenderer;
        [SerializeField] private RouteRenderer		m_RouteRenderer;
        [SerializeField] private Animator			m_Animator;
        [SerializeField] private AudioClip			m_CarAudioClip;
        [SerializeField] private AudioClip			m_BoatAudioClip;
        [SerializeField] private AudioClip			m_AirPlaneAudioClip;
        [SerializeField] private AudioClip          m_ShowVehicle;
        [SerializeField] private AudioSource		m_AudioSource;

        /// <summary>
        /// Set by ChooseVehicle and switched between car and boat by UpdateVehicle; it selects the
        /// top speed, the clip and the animator trigger.
        /// </summary>
        private VehicleType	m_CurrentVehicle;
        /// <summary>
        /// Total world-space length of the current segment, computed once per trip.
        /// </summary>
        private float		m_TravelDistance;
        private float 		m_StartFuel;

        /// <summary>
        /// These must match the Animator's parameter names exactly.
        /// </summary>
        private const string ANIM_SPEED_PARAM = "Speed";
        private const string ANIM_MOTION_PARAM = "Motion";
        private const string ANIM_CAR_PARAM = "Car";
        private const string ANIM_BOAT_PARAM = "Boat";
        private const string ANIM_AIRPLANE_PARAM = "Plain";

        private PlanetRouteSegmentData	_NextStop;
        /// <summary>
        /// Index of the waypoint the vehicle is heading to; it starts at 1 because the vehicle
        /// begins at waypoint 0.
        /// </summary>
        private int 					_CurrentWpIndex;
        /// <summary>
        /// Set by MoveTowardsWaypoint at the final waypoint; the coroutine loop exits on it and
        /// then clears it.
        /// </summary>
        private bool 					_ReachedStop;

        private PlanetStore _Store;
        private bool _Unregistered;

        /// <summary>
        /// Any vehicle kind other than airplane or boat plays the car clip.
        /// </summary>
        AudioClip VehicleSound
        {
            get
            {
                if (m_CurrentVehicle == VehicleType.Airplane)
                    return m_AirPlaneAudioClip;

                if (m_CurrentVehicle == VehicleType.Boat)
                    return m_BoatAudioClip;

                return m_CarAudioClip;
            }
        }

        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                _Unregistered = true;
                // _Store is null if Start never ran, in which case there is nothing to unregister.
                if (_Store != null)
                    _Store.UnregisterObserver(this);
            }
        }

        private void Start()
        {
            _Store = PlanetStore.Instance;
            _Store.RegisterObserver(this);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {

            // PlanetShowButtonsEvt is matched but nothing is done with it.
            if (refreshEvent is PlanetShowButtonsEvt)
            {
            }
            else if (refreshEvent is PlanetChangeStateEvt) // this is when the user selects our planet
            {
                if (_Store.CurrentUiState == PlanetUIState.Planet)
                {
                    Debug.LogError("VehicleController has been Initialized");
                    // Re-Init
                    var curSegment = _Store.GetSegmentData(_Store.Database.CurrentWp);
                    // Re-places the vehicle at the current waypoint's segment each time the UI
                    // enters the planet view.
                    Initialize(curSegment);   
                    
                    if (_Store.CurrentGameState == PlanetGameState.InGame)
                    {
                        // When a game is in progress, travel resumes after a 0.25 second delay.
                        MoveToNextStop(_Store.GetSegmentData(_Store.Database.CurrentWp), 0.25F);
                    }
                }
            }
            else if (refreshEvent is PlanetRestartGameEvt)
            {
                // A restart only re-places the vehicle; it does not start moving.
                var curSegment = _Store.GetSegmentData(_Store.Database.CurrentWp);
                Initialize(curSegment);
            }
        }

        public void Initialize(PlanetRouteSegmentData seg)
        {
            _NextStop = seg;
            _CurrentWpIndex = 1;
            // Reads waypoints 0 and 1, so the segment needs at least two waypoints.
            var newPos = _NextStop.Waypoints[0].Coordinate;
            Vector3 curPosition = m_PlanetRenderer.ConvertGeoPositionToWorld(newPos);
            Vector3 nextPosition = m_PlanetRenderer.ConvertGeoPositionToWorld(_NextStop.Waypoints[1].Coordinate);
            var normal = m_PlanetRenderer.CalculateNormal(curPosition);
            var dir = nextPosition - curPosition;
            dir.Normalize();
            transform.position = curPosition;
            // The vehicle faces the next waypoint, with the surface normal as its up vector, so it
            // sits flat on the sphere.
            transform.rotation = Quaternion.LookRotation(dir, normal);
            ChooseVehicle();
            m_AudioSource.PlayOneShot(m_ShowVehicle);
        }

        public void MoveToNextStop(PlanetRouteSegmentData seg, float waitTime = 0)
        {
            _NextStop = seg;
            // The segment is stored first; the coroutine reads _NextStop after its delay.
            StartCoroutine(WaitAndMoveToNextStop(waitTime));
        }

        private IEnumerator WaitAndMoveToNextStop(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            // The curve is built from the total distance before the vehicle is chosen for this
            // trip.
            CreateSpeedCurve();
            _CurrentWpIndex = 1;
            var newPos = _NextStop.Waypoints[0].Coordinate;
            Vector3 curPosition = m_PlanetRenderer.ConvertGeoPositionToWorld(newPos);
            Vector3 nextPosition = m_PlanetRenderer.ConvertGeoPositionToWorld(_NextStop.Waypoints[1].Coordinate);
            var normal = m_PlanetRenderer.CalculateNormal(curPosition);
            var dir = nextPosition - curPosition;
            dir.Normalize();
            transform.position = curPosition;
            transform.rotation = Quaternion.LookRotation(dir, normal);
            // The camera tracks the vehicle during the 2.2 second pause and the movement that
            // follows.
            m_CameraController.FollowTarget = true;

            yield return new WaitForSeconds(2.2F);

            m_AudioSource.PlayOneShot(m_ShowVehicle);
            ChooseVehicle();
            m_Animator.SetBool(ANIM_MOTION_PARAM, true);
            m_AudioSource.clip = VehicleSound;
            // The vehicle loop clip starts 0.1 seconds after the show-vehicle one-shot.
            m_AudioSource.PlayDelayed(0.1f);

            // Computed once here; MoveTowardsWaypoint subtracts the remaining distance from it to
            // get the distance travelled.
            m_TravelDistance = GetSegmentDistance(_NextStop.Waypoints);
            // Advances one step each frame until MoveTowardsWaypoint sets the flag at the final
            // waypoint.
            while(!_ReachedStop)
            {
                MoveTowardsWaypoint();
                yield return null;
            }

            m_CameraController.FollowTarget = false;
            // Navigation is re-enabled at the segment's last waypoint, where the vehicle has
            // stopped.
            m_CameraController.EnableNavigation(_NextStop.Waypoints.Last().Coordinate);
            m_Animator.SetBool(ANIM_MOTION_PARAM, false);
            m_Animator.SetFloat(ANIM_SPEED_PARAM, 0);
            m_AudioSource.Stop();

            // The flag is cleared before dispatching, so the next trip's loop will run.
            _ReachedStop = false;
            FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetStopReached());
        }

        private void ChooseVehicle()
        {
            var curPos = m_PlanetRenderer.ConvertGeoPositionToWorld(_NextStop.Waypoints[_NextStop.Waypoints.Count - 1].Coordinate);
            var finalPos = m_PlanetRenderer.ConvertGeoPositionToWorld(_NextStop.Waypoints[0].Coordinate);
            // Straight-line world distance between the first and last waypoints, used to choose
            // the airplane.
            var dist = (curPos - finalPos).magnitude;

            // An airplane for long trips; otherwise the first waypoint's terrain picks car on land
            // or boat on water.
            if (dist >= _NextStop.MinDistanceAirplane)
                m_CurrentVehicle = VehicleType.Airplane;
            else if (_NextStop.Waypoints[0].Terrain == TerrainType.Land)
                m_CurrentVehicle = VehicleType.Car;
            else
                m_CurrentVehicle = VehicleType.Boat;

            switch (m_CurrentVehicle)
            {
                case VehicleType.Car:
                    m_Animator.SetTrigger(ANIM_CAR_PARAM);
                    break;

                case VehicleType.Boat:
                    m_Animator.SetTrigger(ANIM_BOAT_PARAM);
                    break;

                case VehicleType.Airplane:
                    m_Animator.SetTrigger(ANIM_AIRPLANE_PARAM);
                    break;
            }
        }

        private void MoveTowardsWaypoint()
        {
            var curPos = transform.position;
            Vector3 nextPosition = m_PlanetRenderer.ConvertGeoPositionToWorld(_NextStop.Waypoints[_CurrentWpIndex].Coordinate);

            var normal = m_PlanetRenderer.CalculateNormal(nextPosition);

            // Unity's Vector3 comparison is approximate, and MoveTowards lands exactly on the
            // target, so this branch ends once the waypoint is reached.
            if (transform.position != nextPosition)
            {
                Vector3 direction = nextPosition - curPos;
                direction.Normalize();

                var wantedRotation = Quaternion.LookRotation(direction, normal);
                // Slerp clamps its factor to 1, so when a frame lasts longer than 1/45 second the
                // rotation snaps straight to the target.
                transform.rotation = Quaternion.Slerp(transform.rotation, wantedRotation, 45 * Time.deltaTime);

                // Remaining distance is summed from the current target waypoint onward, so trip
                // counts the whole leg being driven as already travelled.
                var segment = GetSegmentDistance(_NextStop.Waypoints, _CurrentWpIndex);
                var trip = m_TravelDistance - segment;
                m_RouteRenderer.UpdateSegment(trip, _NextStop.Id);


                // For legs of 3, 4 and 5 units, the total is 12. With index 1, the remaining
                // distance is 9, so trip is 3. With a car, the curve peaks at 12 times 0.4, which
                // is 4.8, so 3 lands on the rising part between 0.1 and 1.
                var calcSpeed = SpeedCurve.Evaluate(trip);

                // For example, a car at curve value 1 moves 0.5 units per second.
                var actualSpeed = GetCurrentVehicleTopSpeed() * calcSpeed;
                
                m_Animator.SetFloat(ANIM_SPEED_PARAM, calcSpeed);

                transform.position = Vector3.MoveTowards(transform.position, nextPosition, actualSpeed * Time.deltaTime);
            }
            else
            {
                // At the last waypoint the trip ends; otherwise the next waypoint's terrain may
                // switch between car and boat.
                if (_CurrentWpIndex + 1 >= _NextStop.Waypoints.Count)
                {
                    _CurrentWpIndex = 0;
                    _ReachedStop = true;
                }
                else
                {
                    _CurrentWpIndex += 1;
                    UpdateVehicle(_NextStop.Waypoints[_CurrentWpIndex]);
                }
            }
        }

        private float GetSegmentDistance(System.Collections.Generic.List<RouteWaypoint> wps, int index = 0)
        {
            float result = 0;
            // Sums straight-line world distances between consecutive waypoints from index onward;
            // an index at or past the last waypoint gives 0.
            for (int i = index; i < wps.Count; ++i)
            {
                if (i + 1 < wps.Count)
                {
                    var curPos = m_PlanetRenderer.ConvertGeoPositionToWorld(wps[i].Coordinate);
                    var finalPos = m_PlanetRenderer.ConvertGeoPositionToWorld(wps[i + 1].Coordinate);
                    result += (finalPos - curPos).magnitude;
                }
            }

            return result;
        }

        private void UpdateVehicle(RouteWaypoint curWp)
        {
            // An airplane keeps flying for the whole segment; only car and boat swap on terrain
            // changes.
            if (m_CurrentVehicle == VehicleType.Airplane)
                return;

            var wpType = curWp.Terrain;
            // Each swap also restarts the audio source with the new vehicle's clip.
            if (wpType == TerrainType.Land && m_CurrentVehicle == VehicleType.Boat)
            {
                m_CurrentVehicle = VehicleType.Car;
                m_Animator.SetTrigger(ANIM_CAR_PARAM);
                m_AudioSource.clip = m_CarAudioClip;
                m_AudioSource.Play();
            }

            if (wpType == TerrainType.Water && m_CurrentVehicle == VehicleType.Car)
            {
                m_CurrentVehicle = VehicleType.Boat;
                m_Animator.SetTrigger(ANIM_BOAT_PARAM);
                m_AudioSource.clip = m_BoatAudioClip;
                m_AudioSource.Play();
            }
        }

        private void CreateSpeedCurve()
        {
            float distance = GetSegmentDistance(_NextStop.Waypoints);
            Keyframe[] keyframes = new Keyframe[3];

            // start
            keyframes[0] = new Keyframe(0, 0.1f, 2.7f, 2.7f);

            switch (m_CurrentVehicle)
            {
                case VehicleType.Car:
                    // The peak's x position is the segment distance times the chosen vehicle's
                    // fraction.
                    keyframes[1] = new Keyframe(distance * CarTopSpeedAtTime, 1, 0, 0);
                    break;

                case VehicleType.Boat:
                    keyframes[1] = new Keyframe(distance * BoatTopSpeedAt, 1, 0, 0);
                    break;

                case VehicleType.Airplane:
                    keyframes[1] = new Keyframe(distance * AirplaneTopSpeedAt, 1, 0, 0);
                    break;
            }

            // end
            keyframes[2] = new Keyframe(distance, 0.1f, -2.7f, -2.7f);

            // The curve is assigned to the public field, replacing whatever the inspector held.
            SpeedCurve = new AnimationCurve(keyframes);
        }

        float GetCurrentVehicleTopSpeed()
        {
            switch (m_CurrentVehicle)
            {
                case VehicleType.Car:
                    return CarTopSpeed;
                case VehicleType.Boat:
                    return BoatTopSpeed;
                case VehicleType.Airplane:
                    return AirPlaneTopSpeed;
                // Any unmatched vehicle kind falls back to car speed.
                default:
                    return CarTopSpeed;
            }
        }
    }
}

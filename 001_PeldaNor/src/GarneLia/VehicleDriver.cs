/*
 * Each frame while the vehicle is racing, Update eases CurrentSpeed toward the target speed, turns
 * it into a distance for that frame and spends that distance node by node along CurrentPath. Any
 * distance left after a node carries on to the next node, and from the end of a lane into its
 * NextPath. Lane changes look up the neighbouring lane through the ChunkPaths that PathManager
 * stores in WaypointPath.Lanes, and then aim at the first node ahead. Nothing moves until
 * StartDriver is given a path, and Reset stops the driver again.
 */
using UnityEngine;

namespace GarneLia
{
    /// <summary>
    /// Drives its vehicle along a lane, node by node, while the vehicle is racing: speeds up to
    /// the base speed (more while boosting), changes lanes, drives on to the next chunk's lane and
    /// tells the vehicle about reached nodes, fuel use and the end of the road.
    /// </summary>
    public class VehicleDriver : MonoBehaviour
    {
        public float Acceleration;
        public float BaseSpeed;
        public float BoostMultiplier = 1.5f;
        public float BoostDuration = 3f;

        /// <summary>
        /// Kept across lane changes and chunk changes, so the vehicle does not slow down when it
        /// switches lanes.
        /// </summary>
        public float CurrentSpeed { get; private set; }
        public bool IsBoosting { get; private set; }
        public WaypointPath CurrentPath { get; private set; }

        private BaseVehicle _Vehicle;
        /// <summary>
        /// Index of the node being driven toward in CurrentPath.WPNodeList; a value equal to Count
        /// means the lane is used up.
        /// </summary>
        private int _NodeIndex;
        private bool _Driving;
        /// <summary>
        /// A Time.time deadline; calling Boost again restarts it from now rather than adding time.
        /// </summary>
        private float _BoostEnd;

        /// <summary>
        /// Looked up once in the parents and then cached; while no BaseVehicle is found, Update
        /// does nothing.
        /// </summary>
        private BaseVehicle Vehicle
        {
            get
            {
                if (_Vehicle == null)
                {
                    _Vehicle = GetComponentInParent<BaseVehicle>();
                }
                return _Vehicle;
            }
        }

        /// <summary>
        /// An overridden BaseSpeed and _BoostEnd are left as they are; with IsBoosting false, the
        /// old deadline has no effect.
        /// </summary>
        public void Reset()
        {
            _Driving = false;
            IsBoosting = false;
            CurrentSpeed = 0;
            CurrentPath = null;
            _NodeIndex = 0;
        }

        public void StartDriver(WaypointPath path)
        {
            CurrentPath = path;
            _NodeIndex = NextNodeIndex(path);
            // A null path leaves the driver stopped.
            _Driving = path != null;
        }

        public void OverrideBaseSpeed(float speed)
        {
            BaseSpeed = speed;
        }

        public void Boost()
        {
            IsBoosting = true;
            _BoostEnd = Time.time + BoostDuration;
        }

        public bool CanSwitchLeft()
        {
            return GetLane(-1) != null;
        }

        public bool CanSwitchRight()
        {
            return GetLane(1) != null;
        }

        public void SwitchLeft()
        {
            SwitchTo(GetLane(-1));
        }

        public void SwitchRight()
        {
            SwitchTo(GetLane(1));
        }

        private WaypointPath GetLane(int step)
        {
            if (CurrentPath == null || CurrentPath.Lanes == null)
            {
                return null;
            }
            // Relies on Index matching the lane's slot in ChunkPaths: outer left has Index 0, so a
            // step of -1 asks for slot -1, which GetPath answers with null, and no left switch is
            // possible.
            return CurrentPath.Lanes.GetPath(CurrentPath.Index + step);
        }

        private void SwitchTo(WaypointPath lane)
        {
            if (lane == null)
            {
                return;
            }
            CurrentPath = lane;
            _NodeIndex = NextNodeIndex(lane);
        }

        /// <summary>
        /// The first node of the lane ahead of the vehicle, so a lane change goes forward.
        /// </summary>
        private int NextNodeIndex(WaypointPath path)
        {
            if (path == null)
            {
                return 0;
            }
            // Compares only z, so lanes are assumed to run along +z. If every node is behind the
            // vehicle, Count is returned and the next Update moves on to NextPath at once.
            for (int i = 0; i < path.WPNodeList.Count; i++)
            {
                if (path.WPNodeList[i].transform.position.z >= transform.position.z)
                {
                    return i;
                }
            }
            return path.WPNodeList.Count;
        }

        private void Update()
        {
            var vehicle = Vehicle;
            if (!_Driving || vehicle == null || !vehicle.IsRacing)
            {
                return;
            }
            if (IsBoosting && Time.time >= _BoostEnd)
            {
                IsBoosting = false;
            }

            // For example, BaseSpeed 20 and multiplier 1.5 give a target of 30; with Acceleration
            // 10 and a deltaTime of 0.1, the speed changes by at most 1 per frame.
            var targetSpeed = IsBoosting ? BaseSpeed * BoostMultiplier : BaseSpeed;
            CurrentSpeed = Mathf.MoveTowards(CurrentSpeed, targetSpeed, Acceleration * Time.deltaTime);

            var step = CurrentSpeed * Time.deltaTime;
            var vTransform = vehicle.transform;
            // One frame can pass several nodes. For example, a step of 5 with nodes 2 and 4 units
            // apart reaches the first node, keeps 3, and then moves 3 toward the second.
            while (_Driving)
            {
                if (_NodeIndex >= CurrentPath.WPNodeList.Count)
                {
                    // The lane goes on in the next chunk; where it does not, the road ends here.
                    if (CurrentPath.NextPath != null)
                    {
                        // The rest of the step is spent on the next chunk's lane, starting at its
                        // first node.
                        CurrentPath = CurrentPath.NextPath;
                        _NodeIndex = 0;
                        continue;
                    }
                    // Driving stops before the finish is reported, and that frame skips
                    // UpdateFuel.
                    _Driving = false;
                    vehicle.ReachedFinishLine();
                    return;
                }

                var node = CurrentPath.WPNodeList[_NodeIndex];
                var toNode = node.transform.position - vTransform.position;
                var distance = toNode.magnitude;
                if (distance > step)
                {
                    // Moves the step's length along the unit direction and turns the vehicle to
                    // face the node.
                    vTransform.position += toNode / distance * step;
                    vTransform.forward = toNode;
                    break;
                }
                // Snapping to the node keeps rounding errors from building up, and the distance
                // used is taken off the step before the node is reported.
                vTransform.position = node.transform.position;
                step -= distance;
                _NodeIndex++;
                vehicle.OnWaypointReached(node);
            }
            vehicle.UpdateFuel();
        }
    }
}

/*
 * AI pickup truck that joins the race when the player's vehicle comes near. Within 150 units, a
 * Waiting truck starts racing at its initial speed. Within 50 units it is marked started for good
 * and takes the player's base speed, first starting to race if it was still Idle. From then on,
 * each waypoint reached may start a delayed lane check that moves it one lane toward the player's
 * path.
 */
using FluxUnity;
using UnityEngine;

namespace GarneLia
{
    public class AggressivePickup : AIVehicle
    {
        public VehicleStats TruckStats;
        public float LaneChangeDelay = 1.5f;
        private Coroutine _LaneCheckCR = null;

        private void Start()
        {
            InitializeVehicle(TruckStats);
        }

        private void Update()
        {
            // Both checks run only until _Started is set, which happens only in the near branch;
            // the 150-unit branch can therefore fire first and the 50-unit branch still applies
            // later.
            if (_Started == false && FluxBaseMonoBehaviourStore<CRGameStore>.Instance.CurrentVehicle != null)
            {
                float distance = (transform.position - FluxBaseMonoBehaviourStore<CRGameStore>.Instance.CurrentVehicle.transform.position).magnitude;
                if (distance < 50)
                {
                    Debug.LogError("Setting AI max speed", gameObject);
                    _Started = true;
                    if (_State == VehicleState.Idle)
                    {
                        _State = VehicleState.Racing;
                        Fire(_Params.Path);
                    }
                    Driver.OverrideBaseSpeed(FluxBaseMonoBehaviourStore<CRGameStore>.Instance.CurrentVehicle.Stats.BaseSpeed);
                }
                else if (distance < 150 && _State == VehicleState.Waiting)
                {
                    Debug.LogError("Starting ai vehicle", gameObject);
                    _State = VehicleState.Racing;
                    Driver.OverrideBaseSpeed(_Params.InitialSpeed);
                    Fire(_Params.Path);
                }
            }
        }

        public override void OnWaypointReached(WaypointNode newWaypoint)
        {
            // Only one lane check runs at a time, and only while the player is racing.
            if (_LaneCheckCR == null && _Store.CurrentVehicle != null && _Store.CurrentVehicle.IsRacing)
            {
                _LaneCheckCR = StartCoroutine(CheckForLaneChange());
            }
        }

        /// <summary>
        /// Waits LaneChangeDelay, then compares path Index values: a higher own Index switches
        /// left, a lower one switches right, one lane per check. Clearing _LaneCheckCR at the end
        /// lets the next waypoint start another check.
        /// </summary>
        System.Collections.IEnumerator CheckForLaneChange()
        {
            if (_Store.CurrentVehicle != null && _Store.CurrentVehicle.IsRacing)
            {
                yield return new WaitForSeconds(LaneChangeDelay);
                WaypointPath playerPath = _Store.CurrentVehicle.Driver.CurrentPath;
                if (playerPath != Driver.CurrentPath)
                {
                    if (Driver.CurrentPath.Index > playerPath.Index)
                    {
                        Driver.SwitchLeft();
                    }
                    else
                    {
                        Driver.SwitchRight();
                    }
                }
            }
            _LaneCheckCR = null;
        }
    }
}

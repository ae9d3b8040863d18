/*
 * An AI vehicle that waits idle at the first waypoint of its path. It starts driving once the
 * player's current vehicle, read from the game store, comes near. Initialize places it and clears
 * its start flag. Update then runs a two-stage proximity start each frame until it has started. On
 * reaching the finish it only parks.
 */
using UnityEngine;

namespace GarneLia
{
    public class AIVehicle : BaseVehicle
    {
        public override VehicleType VehicleType
        {
            get { return VehicleType.Other; }
        }

        protected AIVehicleParameters _Params;
        protected bool _Started;

        public override void Initialize(ISpawnPointParameters sParameters)
        {
            _Started = false;
            Debug.LogError("AI Vehicle initialized", gameObject);
            base.Initialize(sParameters);
            _State = VehicleState.Idle;

            // Parameters of any other type leave _Params null and the vehicle where it was
            // spawned.
            this._Params = sParameters as AIVehicleParameters;
            if (this._Params != null)
            {
                this.transform.position = this._Params.Path.WPNodeList[0].transform.position;
            }
        }

        private void Update()
        {
            if (!_Started)
            {
                if (FluxUnity.FluxBaseMonoBehaviourStore<CRGameStore>.Instance.CurrentVehicle != null)
                {
                    float dist = ((this.transform.position - FluxUnity.FluxBaseMonoBehaviourStore<CRGameStore>.Instance.CurrentVehicle.transform.position).magnitude);
                    // There are two distance bands. Under 150 the vehicle starts at InitialSpeed;
                    // under 50 it switches to BaseSpeed and stops checking. A player closing from
                    // 200 units starts it at 149 and speeds it up at 49.
                    if (dist < 50)
                    {
                        Debug.LogError("Setting AI max speed", gameObject);
                        _Started = true;
                        if (this._State == VehicleState.Idle)
                        {
                            _State = VehicleState.Racing;
                            this.Fire(this._Params.Path);
                        }
                        this.Driver.OverrideBaseSpeed(this._Params.BaseSpeed);
                    }
                    else if (dist < 150 && this._State == VehicleState.Idle)
                    {
                        Debug.LogError("Starting ai vehicle", gameObject);
                        _State = VehicleState.Racing;
                        this.Driver.OverrideBaseSpeed(_Params.InitialSpeed);
                        this.Fire(this._Params.Path);
                    }
                }
            }
        }
        public override void ReachedFinishLine()
        {
            _State = VehicleState.Parked;
        }
    }
}

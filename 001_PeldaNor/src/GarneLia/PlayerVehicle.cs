/*
 * Player-driven vehicle base that burns fuel by forward distance. A crash becomes a game-level
 * crash event three seconds later.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using FluxUnity;

namespace GarneLia
{
	public abstract class PlayerVehicle : BaseVehicle
	{
		protected Vector3 _LasFuelConsumptionPos;
        /// <summary>
        /// Fuel per unit of forward z travel: 75 units cost 1 fuel, or 1.2 while boosting.
        /// </summary>
        const float _FuelMultiplier = 1/75.0f;
        protected override void OnCrash()
        {
            if (_State == VehicleState.PreCrash)
            {
                _State = VehicleState.Crashed;
                PlayAudio(CrashAudio);
                ExplosionFX.Play();
                Debug.LogError("Boom player vehicle");
                StartCoroutine(FinalCrash(3));
            }
        }

        private IEnumerator FinalCrash(int delay)
        {
            yield return new WaitForSeconds(delay);

            FluxUnity.FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CRProcessCrash());
        }

        /// <summary>
        /// Charges fuel for the z distance since the last call and moves the reference point.
        /// Dropping below zero clamps Fuel to 0, sets OutOfFuel and dispatches the event once,
        /// since later calls return early.
        /// </summary>
        public override void UpdateFuel()
        {
            if (this._State != VehicleState.Racing)
            {
                return;
            }

            float distDelta = (this.transform.position.z - _LasFuelConsumptionPos.z);
            if (Driver.IsBoosting)
            {
                distDelta *= 1.2f;
            }

            _LasFuelConsumptionPos = this.transform.position;
            Fuel -= distDelta * _FuelMultiplier;

            if (Fuel < 0)
            {
                Fuel = 0;
                _State = VehicleState.OutOfFuel;
                FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CRProcessOutOfFuel());
            }
        }

        public override void Fire(WaypointPath path)
        {
            base.Fire(path);
            // Resets the fuel reference so distance covered before the start is not charged.
            _LasFuelConsumptionPos = this.transform.position;
        }
    }
}

/*
 * Road-block actor that applies motor torque to its wheels once the player's racing vehicle is
 * near. Power comes from BulldozerParameters when those are passed to Initialize, and OnRecycled
 * zeroes the torque so a reused instance starts still.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneLia
{
    public class BuldozerControler : GameActor, IRoadBlock
    {
        public List<WheelCollider> Wheels;
        
        private float DetectionDistance = 350;
        public float Power = 1500.0f;
        private bool _Triggered;

        public override void Initialize(ISpawnPointParameters sParameters)
        {
            base.Initialize(sParameters);

            if (sParameters is BulldozerParameters)
            {
                var p = sParameters as BulldozerParameters;
                Power = p.Power;
            }
        }

        private void Start()
        {
            var rb = GetComponent<Rigidbody>();
            Debug.LogError("Center of mass: " + rb.centerOfMass);
            rb.centerOfMass = Vector3.zero;
        }

        void Update()
        {
            // Holds while the vehicle is racing and less than DetectionDistance behind on z; the
            // difference turns negative once the vehicle passes, which still meets the test.
            if (!_Triggered &&
                CRGameStore.Instance.CurrentVehicle != null &&
                 CRGameStore.Instance.CurrentVehicle.IsRacing &&
                 transform.position.z - CRGameStore.Instance.CurrentVehicle.transform.position.z < DetectionDistance)
            {
                foreach (var wheel in Wheels)
                {
                    // Power 1500 gives a torque of 15000 on every wheel.
                    wheel.motorTorque = 10 * Power;
                }
            }
        }

        public override void OnRecycled()
        {
            base.OnRecycled();
            _Triggered = false;

            foreach (var wheel in Wheels)
            {
                wheel.motorTorque = 0;
            }     
        }
    }
}

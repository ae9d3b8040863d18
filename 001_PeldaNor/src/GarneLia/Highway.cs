/*
 * Stays idle until Initialize receives HighwayParameters. After that, the first frame the racing
 * vehicle comes within DetectionDistance of it, it plays its sound, sets the animator speed and
 * fires one random lane trigger. Recycling clears both flags so the same actor can fire again.
 */
using UnityEngine;

namespace GarneLia
{
    public class Highway : GameActor
    {
        private bool _Triggered;
        public float DetectionDistance = 150;
        public Animator HigwayAnimator;
        public float VehicleSpeed = 0.3f;
        public AudioSource EffectSource;

        private bool _Initialized;

        public override void Initialize(ISpawnPointParameters sParameters)
        {
            base.Initialize(sParameters);
            // Other parameter types leave _Initialized false, so Update never triggers this
            // highway.
            if (sParameters is HighwayParameters)
            {
                var hParams = sParameters as HighwayParameters;
                DetectionDistance = hParams.DetectionDistance;
                VehicleSpeed = hParams.VehicleSpeed;
                _Initialized = true;
                Debug.LogError("Highway inited");
            }
        }
        // Update is called once per frame
        void Update()
        {
            if (!_Initialized)
            {
                return;
            }
            // Only the z difference is measured. Once the vehicle is level with or past the
            // highway, the difference is negative and also counts as within range.
            if (!_Triggered && GarneLia.CRGameStore.Instance.CurrentVehicle != null && GarneLia.CRGameStore.Instance.CurrentVehicle.IsRacing && transform.position.z - GarneLia.CRGameStore.Instance.CurrentVehicle.transform.position.z < DetectionDistance)
            {
                EffectSource.Play();
                HigwayAnimator.speed = VehicleSpeed;
                // The integer Random.Range excludes its upper bound, so the trigger is one of
                // lane_1 to lane_4.
                HigwayAnimator.SetTrigger("lane_" + Random.Range(1, 5));
                _Triggered = true;
            }
        }

        public override void OnRecycled()
        {
            base.OnRecycled();
            _Initialized = _Triggered = false;
        }

    }
}

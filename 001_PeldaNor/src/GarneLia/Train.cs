/*
 * Pooled scene prop that plays a train pass once when the racing player vehicle comes within
 * DetectionDistance. Initialize copies distance and animation speed from TrainParameters and only
 * then enables the check; other parameter types leave it inactive. OnRecycled clears both flags,
 * so a reused train needs Initialize again.
 */
using UnityEngine;
using FluxUnity;
namespace GarneLia
{
    public class Train : GameActor
    {
        private bool _Triggered;
        public float DetectionDistance = 150;
        public float TrainSpeed = 0.3f;
        public AudioSource TrainSirenSource;
        public Animator TrainAnimator;
        private bool _Initialized;

        public override void Initialize(ISpawnPointParameters sParameters)
        {
            base.Initialize(sParameters);

            if (sParameters is TrainParameters)
            {
                TrainParameters tParams = sParameters as TrainParameters;
                this.DetectionDistance = tParams.DetectionDistance;
                this.TrainSpeed = tParams.TrainSpeed;
                _Initialized = true;
            }
        }


        private void Update()
        {
            if (!_Initialized)
            {
                return;
            }

            if (!_Triggered)
            {
                if (FluxBaseMonoBehaviourStore<CRGameStore>.Instance.CurrentVehicle != null)
                {
                    if (FluxBaseMonoBehaviourStore<CRGameStore>.Instance.CurrentVehicle.IsRacing)
                    {
                        // Straight-line distance in all three axes. With the default of 150, a
                        // vehicle 100 ahead and 50 to the side, about 112 away, starts it.
                        float dist = (this.transform.position - FluxBaseMonoBehaviourStore<CRGameStore>.Instance.CurrentVehicle.transform.position).magnitude;
                        if (dist < this.DetectionDistance)
                        {
                            Debug.LogError("Starting train", gameObject);
                            TrainSirenSource.Play();
                            // Scales the train_pass animation, so 0.3 plays it at 30% speed.
                            TrainAnimator.speed = TrainSpeed;
                            TrainAnimator.SetTrigger("train_pass");
                            _Triggered = true;
                        }
                    }
                }
            }
        }

        public override void OnRecycled()
        {
            base.OnRecycled();

            _Initialized = _Triggered = false;
        }
    }
}

/*
 * A trigger that, when a flying `BaseFlier` enters it, dispatches `ActivateCheckPoint` with the
 * configured `Position` and stops its sparks. The sparks start with a burst of 25 whenever the
 * object is enabled.
 */
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{
    public class CheckpointControl : MonoBehaviour
    {
		public Vector3 Position;
	    public ParticleSystem Sparks;

	    private void OnEnable()
	    {
		    Sparks.Play();
		    Sparks.Emit(25);
	    }

	    private void OnTriggerEnter(Collider other)
	    {
		    var fly = other.gameObject.GetComponent<BaseFlier>();
		    if (fly != null && fly.IsFlying)
		    {
			    Debug.LogError("Checkpoint activated!");
				FluxDispatcher<ABDispatcher>.Instance.Dispatch(new ActivateCheckPoint{Position = Position});
			    Sparks.Stop();
            }
	    }

	    public void StopParticles()
	    {
		    Sparks.Stop();
	    }
    }
}

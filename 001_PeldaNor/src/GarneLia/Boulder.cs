/*
 * Road block that, the first time it is no more than 200 units ahead of the current vehicle along
 * z, plays its animation, sound and every particle effect once. OnSpawned clears the flag so a
 * recycled boulder can fire again.
 */
using UnityEngine;

namespace GarneLia
{
	public class Boulder : RoadBlock
	{
		
		public GameObject BoulderObj;
		public Vector3 Direction;
		private bool _Triggered;
		public Animation Anim;
		public System.Collections.Generic.List<ParticleSystem> Effects;
		public AudioSource BoulderSource;

		void Update()
		{
			if ( ! _Triggered && (FluxUnity.FluxBaseMonoBehaviourStore<CRGameStore>.Instance.CurrentVehicle != null) && (transform.position.z - FluxUnity.FluxBaseMonoBehaviourStore<CRGameStore>.Instance.CurrentVehicle.transform.position.z <= 200))
			{
				Anim.Play();
				BoulderSource.Play();
				_Triggered = true;
				foreach ( var fx in Effects)
				{
					fx.Play();
				}
			}
		}

		public override void OnSpawned()
		{
			base.OnSpawned();
			_Triggered = false;
		}
	}
}

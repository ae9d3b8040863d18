/*
 * Hazard that makes a triggering vehicle slide and plays its sound. A new vehicle triggers at
 * once, but the same vehicle only after more than two seconds. OnSpawned clears the timer and
 * OnRecycled forgets the last vehicle.
 */
using UnityEngine;

namespace GarneLia
{
	public class OilSpill : GameActor, ITrigger
	{
		//*************************************************
		//** Public Data Members
		public AudioSource AudioEffect;

		//*************************************************
		//** Private Data Members
		private IVehicle _LastVehicle;
		private float _LastSlide;

		public override void OnSpawned()
		{
			base.OnSpawned();
			_LastSlide = 0;
		}

		public void Trigger( IVehicle triggerer, GameObject vObj)
		{
			if ((triggerer != _LastVehicle) || (Time.time - _LastSlide > 2))
			{
				_LastSlide = Time.time;
				_LastVehicle = triggerer;
				triggerer.Hit( HitForceType.Slides, Vector3.zero);
				AudioEffect.Play();
			}
		}

		public override void OnRecycled()
		{
			base.OnRecycled();
			_LastVehicle = null;
		}
	}		
}

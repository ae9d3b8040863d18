/*
 * Hazard whose coroutine, started each time the object is enabled, flips an active flag every two
 * seconds. Each flip plays or stops the sound and sets the animator's "cloud_strike" bool to
 * match. A triggering vehicle is hit only while the flag is active, with AlwaysCrash and a force
 * of 1500 opposite the cloud's forward.
 */
using System.Collections;
using UnityEngine;

namespace GarneLia
{
	public class LightningCloud : GameActor, ITrigger
	{
		//*************************************************
		//** Public Data Members
		public Animator CloudAnimator;
		public AudioSource AudioEffect;

		//*************************************************
		//** Private Data Members
		private bool _Active;

		private void OnEnable()
		{
			StartCoroutine( LightningCycle());
		}

		public void Trigger(IVehicle triggerer, GameObject vObj)
		{
			if ( ! _Active)
				return;

			triggerer.Hit( HitForceType.AlwaysCrash, transform.forward*-1500);
		}

		private IEnumerator LightningCycle()
		{
			while (true)
			{
				yield return new WaitForSeconds( 2);
				_Active = ! _Active;
				if (_Active)
				{
					AudioEffect.Play();
				}
				else
				{
					AudioEffect.Stop();
				}
				CloudAnimator.SetBool( "cloud_strike", _Active);
			}
		}
	}		
}

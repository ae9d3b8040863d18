/*
 * Petrol collectable that spins 100 degrees per second. Only the first Activate plays its sound
 * and deactivates the object. OnSpawned reactivates it and rearms the flag so a recycled can works
 * again.
 */
using UnityEngine;

namespace GarneLia
{
	public class Jerrycan : GameActor, ICollectable
	{
		//*************************************************
		//** Public Data Members
		public AudioSource SoundSource;
		public GameObject Root;
		private bool _Triggered;

		public CollectableType Type
		{ 
			get { return CollectableType.Petrol; }
		}

		public override void OnSpawned()
		{
			base.gameObject.SetActive( true);
			_Triggered = false;
 		}

		public void Activate()
		{
			if ( ! _Triggered)
			{
				_Triggered = true;
				SoundSource.Play();
				this.gameObject.SetActive( false);
			}
		}

		void Update()
		{
			this.transform.Rotate( 0, Time.deltaTime*100, 0);
		}
	}		
}

/*
 * Scales an AudioSource's pitch by a clock's time scale, starting from the pitch captured at
 * construction and clamped to the range 0.3 to 1.
 */
using UnityEngine;

namespace FlyAngry
{
	public class AudioSourceClockComponent : ClockComponent<AudioSource>
	{
		private float _Pitch;
		
		public AudioSourceClockComponent(Clock clock, AudioSource component) : base(clock, component)
		{
			_Pitch = component.pitch;       
		}
		
		public override void AdjustProperties (float timeScale)
		{
	        // A zero scale keeps the last pitch. Example: base 1 with scale 0.5 gives 0.5, while
	        // scale 2 gives 2, clamped to 1.
	        if (timeScale == 0)
	        {
	            return;
	        }

			if (this.Component != null)
			{
				this.Component.pitch = Mathf.Clamp(_Pitch * timeScale, 0.3f, 1f);            
			}
			else
			{
			    Debug.LogError(this.Clock.gameObject.name +  " had a component destroyed...");
	            Debug.Break();
			}					
		}

	}
}

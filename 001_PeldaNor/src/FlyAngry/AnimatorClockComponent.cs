/*
 * Scales an Animator's playback speed by a clock's time scale. The scale is always applied to the
 * speed captured at construction, so repeated adjustments never compound.
 */
using UnityEngine;

namespace FlyAngry
{
	public class AnimatorClockComponent : ClockComponent<Animator>
	{
		private float _Speed;

		public AnimatorClockComponent(Clock clock, Animator component) : base(clock, component)
		{
			_Speed = component.speed;       
		}
		
		public override void AdjustProperties (float timeScale)
		{
			if (this.Component != null)
			{
				this.Component.speed = _Speed * timeScale;            
			}
			else
			{
	            Debug.LogError(this.Clock.gameObject.name +  " had a component destroyed...");
	            // Debug.Break pauses the editor, so a destroyed Animator halts play for
	            // inspection.
	            Debug.Break();
			}					
		}
	}
}

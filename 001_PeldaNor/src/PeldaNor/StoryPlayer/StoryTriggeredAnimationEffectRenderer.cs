/*
 * Adds a trigger detector and an animation effect renderer to its own object, then plays the
 * stored animation each time the configured trigger fires. RenderTriggeredAnimation replaces both
 * the effect and the trigger being waited for.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaNor.StoryPlayer
{
	//Responsible for waiting for a trigger and performing its animation effect
	public class StoryTriggeredAnimationEffectRenderer : MonoBehaviour
	{
		StoryAnimationEffectRenderer AnimationEffectRenderer;
		StoryTriggeredAnimationEffect CurrentTriggeredAnimationEffect;
		StoryTriggerDetector TriggerDetector;

		void Awake()
		{
			TriggerDetector = gameObject.AddComponent<StoryTriggerDetector>();
			AnimationEffectRenderer = gameObject.AddComponent<StoryAnimationEffectRenderer>();

			TriggerDetector.OnTrigger += OnTrigger;
		}

		public void RenderTriggeredAnimation(StoryTriggeredAnimationEffect TriggeredAnimationEffect)
		{
			CurrentTriggeredAnimationEffect = TriggeredAnimationEffect;
			TriggerDetector.WaitForTrigger(TriggeredAnimationEffect.Trigger);
		}

		void OnTrigger()
		{
			// The effect is read when the trigger fires, so the animation from the latest call is
			// the one played.
			AnimationEffectRenderer.RenderAnimation(CurrentTriggeredAnimationEffect.Animation);
		}
	}
}

/*
 * Connects a trigger detector to an animation renderer, both added to the same GameObject in
 * Awake. The animation is prepared as soon as it is requested and is played only when the detector
 * fires. One subscription serves every request, so the effect that was requested last is the one
 * that plays.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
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

		public void RenderTriggeredAnimation(StoryTriggeredAnimationEffect TriggeredAnimationEffect, System.Action OnAnimationStarted, System.Action OnAnimationFinished )
		{
			// The effect is stored before the detector is armed, because OnTrigger reads the
			// stored effect when it fires. A later call replaces the pending effect.
			CurrentTriggeredAnimationEffect = TriggeredAnimationEffect;
			TriggerDetector.WaitForTrigger(TriggeredAnimationEffect.Trigger);
			AnimationEffectRenderer.OnAnimationStarted = OnAnimationStarted;
			AnimationEffectRenderer.OnAnimationFinished = OnAnimationFinished;
			AnimationEffectRenderer.PrepareToRenderAnimation(CurrentTriggeredAnimationEffect.Animation);
		}

		void OnTrigger() => AnimationEffectRenderer.RenderAnimation(CurrentTriggeredAnimationEffect.Animation);
	}
}

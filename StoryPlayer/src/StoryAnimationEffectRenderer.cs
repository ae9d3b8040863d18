/*
 * Plays one story animation effect on a UI object with DOTween tweens. Awake builds two tables
 * keyed by effect type: a prepare step that puts the object into its start state (zero scale, zero
 * alpha, offscreen or hidden text), and a perform step that returns the tween toward the final
 * state. PrepareToRenderAnimation is meant to run before the story is shown. RenderAnimation then
 * schedules the perform step after the effect's delay, or only the sound when the type has no
 * perform step. Before anything plays, the play context's delegate can decline. An accepted tween
 * gets its loop, ease and completion callback, and then the sound plays.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PeldaNor.StoryPlayer;

namespace StoryPlayer {
	public class StoryAnimationEffectRenderer : MonoBehaviour {
		/// <summary>
		/// Anchored position saved by the four move prepare steps, which
		/// PerformMoveToOriginalPosition tweens back to; if no prepare step ran, it is still (0,0)
		/// and the element slides there.
		/// </summary>
		private Vector2 originalPosition = Vector2.zero;

		private StoryAnimationEffect AnimationEffect;
		private StoryAudioResourcePlayer AudioEffectPlayer;
		private PrepareAnimationDict PrepareAnimation;
		private PeformAnimationDict PerformAnimation;
		private RectTransform rt;
		/// <summary>
		/// Tween of the last performed effect, kept so OnDisable can kill it.
		/// </summary>
		private Tween currentAnimationTween;

		/// <summary>
		/// Both start as empty delegates so they can be invoked without null checks;
		/// OnAnimationFinished is attached as the tween's completion callback.
		/// </summary>
		public Action OnAnimationStarted = () => { };
		public Action OnAnimationFinished = () => { };
		
		private void Awake() {
			PerformAnimation = new PeformAnimationDict();
			PerformAnimation.Add(StoryAnimationEffectType.Pop, PerformPopIn);
			PerformAnimation.Add(StoryAnimationEffectType.Fade, PerformFadeIn);
			// All four move types share one perform step because the direction is set only by
			// their separate prepare steps.
			PerformAnimation.Add(StoryAnimationEffectType.MoveFromLeft, PerformMoveToOriginalPosition);
			PerformAnimation.Add(StoryAnimationEffectType.MoveFromBottom, PerformMoveToOriginalPosition);
			PerformAnimation.Add(StoryAnimationEffectType.MoveFromRight, PerformMoveToOriginalPosition);
			PerformAnimation.Add(StoryAnimationEffectType.MoveFromTop, PerformMoveToOriginalPosition);
			PerformAnimation.Add(StoryAnimationEffectType.Scale, PerformScale);
			PerformAnimation.Add(StoryAnimationEffectType.CharByChar, PerformCharByCharAnimation);
			PerformAnimation.Add(StoryAnimationEffectType.Rotate, PerformRotateAnimation);
			PerformAnimation.Add(StoryAnimationEffectType.MoveBy, PerformMoveByAnimation);
			this.PerformAnimation = PerformAnimation;

			// Scale, Rotate and MoveBy have no prepare entry, so they animate from whatever state
			// the object already has.
			PrepareAnimation = new PrepareAnimationDict();
			PrepareAnimation.Add(StoryAnimationEffectType.Pop, PreparePopIn);
			PrepareAnimation.Add(StoryAnimationEffectType.Fade, PrepareFadeIn);
			PrepareAnimation.Add(StoryAnimationEffectType.MoveFromLeft, PrepareMoveFromLeft);
			PrepareAnimation.Add(StoryAnimationEffectType.MoveFromBottom, PrepareMoveFromBottom);
			PrepareAnimation.Add(StoryAnimationEffectType.MoveFromRight, PrepareMoveFromRight);
			PrepareAnimation.Add(StoryAnimationEffectType.MoveFromTop, PrepareMoveFromTop);
			PrepareAnimation.Add(StoryAnimationEffectType.CharByChar, PrepareCharByCharAnimation);
			this.PrepareAnimation = PrepareAnimation;

			// Cached RectTransform used by the move, rotate and move-by steps.
			this.rt = GetComponent<RectTransform>();
		}

		private void OnDisable() {
			// Only a tween that is still playing is killed, so it stops driving this object after
			// it is disabled.
			if (currentAnimationTween != null && currentAnimationTween.IsPlaying()) {
				currentAnimationTween.Kill();
			}
		}

		// To call before the story is actually displayed
		public void PrepareToRenderAnimation(StoryAnimationEffect animationEffect) {
			// Types without a prepare step are skipped with no error.
			if (PrepareAnimation.ContainsKey(animationEffect.Type)) {
				PrepareAnimation[animationEffect.Type]();
			}
		}

		public void RenderAnimation(StoryAnimationEffect animationEffect) {
			// Stored in a field because Invoke passes no arguments to the delayed method.
			AnimationEffect = animationEffect;

			if (!animationEffect.Sound.IsEmpty) {
				// The audio player is only added when the effect has a sound; otherwise the field
				// keeps whatever an earlier effect set.
				AudioEffectPlayer = gameObject.EnsureComponent<StoryAudioResourcePlayer>();
			}

			if (PerformAnimation.ContainsKey(animationEffect.Type)) {
				// Invoke finds the method by its string name, so renaming PerformActualAnimation
				// or PlayAnimationSound breaks this delayed call.
				Invoke("PerformActualAnimation", animationEffect.DelayInSeconds);
			} else {
				// Maybe this animation is just to play sound
				Invoke("PlayAnimationSound", animationEffect.DelayInSeconds);
			}
		}

		private void PerformActualAnimation() {
			// The delegate is passed PerformActualAnimation itself; when it returns false, no
			// tween, started event or sound happens here.
			bool willPerformAnimation = StoryPlayContext.Current.AnimationEffectRendererDelegate.WillPerformAnimationEffect(this, AnimationEffect, PerformActualAnimation);

			if (!willPerformAnimation) {
				return;
			}

			currentAnimationTween = PerformAnimation[AnimationEffect.Type]();
			OnAnimationStarted();

			if (AnimationEffect.Loop) {
				// A loop count of -1 repeats forever, so a looping tween never completes and
				// OnAnimationFinished never fires for it.
				currentAnimationTween.SetLoops(-1, AnimationEffect.LoopType);
			}
			// Any ease set here replaces the ease a perform step chose, so PerformPopIn's OutBack
			// is overwritten by Linear or the effect's own ease.
			if (AnimationEffect.CanCustomizeEase) {
				currentAnimationTween.SetEase(AnimationEffect.Ease);
			} else {
				currentAnimationTween.SetEase(Ease.Linear);
			}
			currentAnimationTween.OnComplete(OnAnimationFinished.Invoke);
			PlayAnimationSound();
		}

		private void PlayAnimationSound() {
			// Does nothing while no effect with a sound has been rendered on this object.
			if (AudioEffectPlayer != null) AudioEffectPlayer.PlayAudio(AnimationEffect.Sound);
		}

		#region Prepare

		private void PreparePopIn() {
			transform.localScale = Vector3.zero;
		}

		private void PrepareFadeIn() {
			CanvasGroup cg = gameObject.EnsureComponent<CanvasGroup>();
			cg.alpha = 0;
		}

		/// <summary>
		/// Screen point (0,0) is the bottom-left corner; in local space its x is the screen's left
		/// edge. Shifting by that offset minus the width right of the pivot puts the element's
		/// right edge on it: width 200 at pivot 0.5 with left at -500 gives a shift of -600.
		/// </summary>
		private void PrepareMoveFromLeft() {
			originalPosition = rt.anchoredPosition;
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, Vector2.zero, Camera.main, out localPoint);
			float left = localPoint.x;
			Vector2 pos = rt.anchoredPosition;
			pos.x = left - rt.sizeDelta.x * (1f - rt.pivot.x) + pos.x;
			rt.anchoredPosition = pos;
		}

		/// <summary>
		/// Uses the top-left screen corner and adds the height below the pivot, so the element's
		/// bottom edge lands on the screen's top edge.
		/// </summary>
		private void PrepareMoveFromTop() {
			originalPosition = rt.anchoredPosition;
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, new Vector2(0, Camera.main.pixelHeight), Camera.main, out localPoint);
			float top = localPoint.y;
			Vector2 pos = rt.anchoredPosition;
			pos.y = top + rt.sizeDelta.y * rt.pivot.y + pos.y;
			rt.anchoredPosition = pos;
		}

		/// <summary>
		/// Mirrors PrepareMoveFromTop using the bottom-left corner, so the element's top edge lands
		/// on the screen's bottom edge.
		/// </summary>
		private void PrepareMoveFromBottom() {
			originalPosition = rt.anchoredPosition;
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, Vector2.zero, Camera.main, out localPoint);
			float bottom = localPoint.y;
			Vector2 pos = rt.anchoredPosition;
			pos.y = bottom - rt.sizeDelta.y * (1f - rt.pivot.y) + pos.y;
			rt.anchoredPosition = pos;
		}

		/// <summary>
		/// Uses the bottom-right screen corner and adds the width left of the pivot, so the
		/// element's left edge lands on the screen's right edge.
		/// </summary>
		private void PrepareMoveFromRight() {
			originalPosition = rt.anchoredPosition;
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, new Vector2(Camera.main.pixelWidth, 0), Camera.main, out localPoint);
			float right = localPoint.x;
			Vector2 pos = rt.anchoredPosition;
			pos.x = right + rt.sizeDelta.x * rt.pivot.x + pos.x;
			rt.anchoredPosition = pos;
		}


		/// <summary>
		/// The text-specific work lives in a separate component on the same object, which the
		/// perform step reuses through EnsureComponent.
		/// </summary>
		private void PrepareCharByCharAnimation() {
			StoryTextCharByCharAnimationEffectRenderer charByCharRenderer = gameObject.EnsureComponent<StoryTextCharByCharAnimationEffectRenderer>();
			charByCharRenderer.PrepareAnimation();
		}
		#endregion

		#region Perform
		/// <summary>
		/// Grows from the zero scale set by PreparePopIn to 1; without that step it starts from the
		/// current scale.
		/// </summary>
		private Tween PerformPopIn() {
			return transform.DOScale(1, AnimationEffect.DurationInSeconds).SetEase(Ease.OutBack);
		}

		private Tween PerformFadeIn() {
			// EnsureComponent finds the CanvasGroup PrepareFadeIn added, and fades its alpha from
			// 0 to 1.
			CanvasGroup cg = gameObject.EnsureComponent<CanvasGroup>();
			return cg.DOFade(1, AnimationEffect.DurationInSeconds);
		}

		private Tween PerformMoveToOriginalPosition() {
			return rt.DOAnchorPos(originalPosition, AnimationEffect.DurationInSeconds);
		}

		private Tween PerformScale() {
			// Value is the target uniform scale, not a multiplier of the current one.
			return transform.DOScale(AnimationEffect.Value, AnimationEffect.DurationInSeconds);
		}

		private Tween PerformCharByCharAnimation() {
			StoryTextCharByCharAnimationEffectRenderer charByCharRenderer = gameObject.EnsureComponent<StoryTextCharByCharAnimationEffectRenderer>();

			// The effect chooses whether the text reveal is timed by a character speed or by the
			// total duration.
			if (AnimationEffect.UseSpeedInsteadOfDuration) {
				return charByCharRenderer.PerformAnimationWithSpeed(AnimationEffect.Speed);
			} else {
				return charByCharRenderer.PerformAnimationWithDuration(AnimationEffect.DurationInSeconds);
			}
		}

		private Tween PerformRotateAnimation() {
			// Value is an absolute target angle around z, so repeating the effect on an already
			// rotated object does not rotate further.
			return rt.DORotate(new Vector3(0, 0, AnimationEffect.Value), AnimationEffect.DurationInSeconds);
		}

		private Tween PerformMoveByAnimation() {
			// The target is taken from the position when the tween starts, so the move is relative
			// to the current position.
			return rt.DOAnchorPos(rt.anchoredPosition + AnimationEffect.Move.ToVector2(), AnimationEffect.DurationInSeconds);
		}
		#endregion
	}
}

/*
 * Plays one entrance or scale animation on a UI object. RenderAnimation stores the effect and runs
 * the matching preparation step at once, which puts the object in its starting state. After the
 * effect's delay it calls PerformActualAnimation, which starts the DOTween tween for that type and
 * plays the optional sound. The preparation and perform steps share the stored effect and, for the
 * move types, the saved starting position. Char-by-char text is handed to a separate renderer on
 * the same object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace PeldaNor.StoryPlayer
{
	/// <summary>
	/// Maps an animation type to the parameterless step that handles it.
	/// </summary>
	internal class AnimationDict : Dictionary<StoryAnimationEffectType, Action> { }

	public class StoryAnimationEffectRenderer : MonoBehaviour
	{
		StoryAnimationEffect AnimationEffect;
		StoryAudioResourcePlayer AudioEffectPlayer;

		/// <summary>
		/// Not every type has a preparation step (Scale has none), so this map is checked with
		/// ContainsKey before use.
		/// </summary>
		AnimationDict PrepareAnimation;
		AnimationDict PerformAnimation;

		RectTransform rt;
		/// <summary>
		/// Anchored position saved by a move preparation step; the shared move perform step tweens
		/// back to it.
		/// </summary>
		Vector2 originalPosition = Vector2.zero;

		/// <summary>
		/// Both maps and the cached RectTransform are filled here, so RenderAnimation must run only
		/// after this component has awoken.
		/// </summary>
		private void Awake()
		{
            PerformAnimation = new AnimationDict{
                { StoryAnimationEffectType.Pop, PerformPopIn },
                { StoryAnimationEffectType.Fade, PerformFadeIn },
                { StoryAnimationEffectType.MoveFromLeft, PerformMoveToOriginalPosition },
                { StoryAnimationEffectType.MoveFromBottom, PerformMoveToOriginalPosition },
                { StoryAnimationEffectType.MoveFromRight, PerformMoveToOriginalPosition },
                { StoryAnimationEffectType.MoveFromTop, PerformMoveToOriginalPosition },
                { StoryAnimationEffectType.Scale, PerformScale },
                { StoryAnimationEffectType.CharByChar, PerformCharByCharAnimation },
            };

			PrepareAnimation = new AnimationDict{
                { StoryAnimationEffectType.Pop, PreparePopIn },
                { StoryAnimationEffectType.Fade, PrepareFadeIn },
                { StoryAnimationEffectType.MoveFromLeft, PrepareMoveFromLeft },
                { StoryAnimationEffectType.MoveFromBottom, PrepareMoveFromBottom },
                { StoryAnimationEffectType.MoveFromRight, PrepareMoveFromRight },
                { StoryAnimationEffectType.MoveFromTop, PrepareMoveFromTop },
                { StoryAnimationEffectType.CharByChar, PrepareCharByCharAnimation },
            };

			rt = GetComponent<RectTransform>();
		}

		public void RenderAnimation(StoryAnimationEffect AnimationEffect)
		{
			this.AnimationEffect = AnimationEffect;

			// The audio player is added only when there is a sound, and PerformActualAnimation
			// plays audio only when this field is set.
			if (!AnimationEffect.Sound.IsEmpty)
			{
				AudioEffectPlayer = gameObject.EnsureComponent<StoryAudioResourcePlayer>();
			}

			if (PrepareAnimation.ContainsKey (AnimationEffect.Type)) {
				PrepareAnimation [AnimationEffect.Type] ();
			}

			// Invoke finds the method by its name string, so renaming PerformActualAnimation
			// breaks the delayed start without a compile error.
			Invoke ("PerformActualAnimation", AnimationEffect.DelayInSeconds);
		}

		void PerformActualAnimation ()
		{
			// Every type that reaches here must be a key of PerformAnimation, or the lookup throws
			// KeyNotFoundException.
			PerformAnimation [AnimationEffect.Type] ();

			if (AudioEffectPlayer != null)
			{
				AudioEffectPlayer.PlayAudio(AnimationEffect.Sound);		
			}
		}

		#region
		/// <summary>
		/// Scale zero hides the object until the pop tween grows it to 1.
		/// </summary>
		void PreparePopIn ()
		{
			transform.localScale = Vector3.zero;
		}

		void PerformPopIn ()
		{
			// OutBack overshoots past 1 before settling, which gives the pop.
			transform.DOScale (1.0f, AnimationEffect.DurationInSeconds).SetEase(Ease.OutBack);
		}
		#endregion

		#region
		void PrepareFadeIn ()
		{
			// EnsureComponent makes preparation and perform work on the same CanvasGroup.
			CanvasGroup cg = gameObject.EnsureComponent<CanvasGroup>();
			cg.alpha = 0.0f;
		}

		void PerformFadeIn ()
		{
			CanvasGroup cg = gameObject.EnsureComponent<CanvasGroup>();
			cg.DOFade (1.0f, AnimationEffect.DurationInSeconds).SetEase(Ease.OutQuad);
		}
		#endregion
		#region
		void PrepareMoveFromLeft()
		{
            // Example: an element 400 wide gets x = -200, half its width left of x 0, and the
            // perform step later tweens it back to the saved position.
            originalPosition = rt.anchoredPosition;

			Vector2 newPosition = rt.anchoredPosition;
            newPosition.x = -(rt.sizeDelta.x / 2.0f);
            rt.anchoredPosition = newPosition;
		}

        void PrepareMoveFromTop()
        {
            originalPosition = rt.anchoredPosition;

            int pageHeight = StoryPage.Size.Height;
            Vector2 newPosition = rt.anchoredPosition;
            // With StoryPage.Size's default height of 1080 and an element 200 tall, y becomes 1080
            // + 100 = 1180.
            newPosition.y = pageHeight + (rt.sizeDelta.y / 2.0f);
            rt.anchoredPosition = newPosition;
        }

        void PrepareMoveFromBottom()
        {
            originalPosition = rt.anchoredPosition;
            
			Vector2 newPosition = rt.anchoredPosition;
			newPosition.y = -(rt.sizeDelta.y / 2.0f);
            rt.anchoredPosition = newPosition;
        }

        void PrepareMoveFromRight()
        {
            originalPosition = rt.anchoredPosition;
            
			int pageWidth = StoryPage.Size.Width;
			Vector2 newPosition = rt.anchoredPosition;
			// With the default page width of 1920 and an element 400 wide, x becomes 1920 + 200 =
			// 2120.
			newPosition.x = pageWidth + (rt.sizeDelta.x / 2.0f);
            rt.anchoredPosition = newPosition;
        }

        void PerformMoveToOriginalPosition ()
        {
			// Tweens to whatever the preparation step saved; all four move types have one, and it
			// always runs before this one.
			rt.DOAnchorPos (originalPosition, AnimationEffect.DurationInSeconds).SetEase(Ease.OutQuad);
        }
		#endregion

		#region
		void PerformScale ()
		{
			// With no preparation step for Scale, the tween starts from the object's current scale
			// and ends at the effect's Value.
			transform.DOScale (AnimationEffect.Value, AnimationEffect.DurationInSeconds).SetEase(Ease.OutQuad);
		}
		#endregion

		#region
		void PrepareCharByCharAnimation ()
		{
			// The char-by-char renderer is added on first use; preparation and perform both reach
			// the same instance through EnsureComponent.
			StoryTextCharByCharAnimationEffectRenderer renderer = gameObject.EnsureComponent<StoryTextCharByCharAnimationEffectRenderer>();
			renderer.PrepareAnimation ();
		}

		void PerformCharByCharAnimation ()
		{
			StoryTextCharByCharAnimationEffectRenderer renderer = gameObject.EnsureComponent<StoryTextCharByCharAnimationEffectRenderer>();
			renderer.PerformAnimation ();
		}
		#endregion
	}
}

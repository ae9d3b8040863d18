/*
 * Builds one story element on this GameObject, with one component per concern: size, optional text
 * on a child object, transform, background image, background color, one renderer per animation and
 * one performer per triggered or toy action. The play context's image delegate may swap the
 * background image for another one before the size is worked out from it. Animation callbacks are
 * reduced to two events: the animation at list index 0 starting, and the one at the last index
 * finishing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PeldaNor.StoryPlayer;

namespace StoryPlayer {
	public class StoryElementRenderer : MonoBehaviour {
		public StoryElement Element;

		public System.Action OnFirstAnimationStarted = () => { };
		public System.Action OnLastAnimationFinished = () => { };

		public void RenderElement(StoryElement Element, StoryPage inPage) {
			this.Element = Element;
			Render(inPage);
		}

		private void Render(StoryPage inPage) {
			StoryImageResource Image = Element.BackgroundImage;

			if (!Image.IsEmpty) {
				StoryImageResource alternative = null;
				// The alternative is only used when the delegate returns true; otherwise the
				// element's own image stays.
				if (StoryPlayContext.Current.ImageRendererDelegate.ShouldRenderAlternativeImageResource(inPage, Element.BackgroundImage, out alternative)) {
					Image = alternative;
				}
			}

			StoryElementSize Size = Element.GetEffectiveSize(Image);

			StoryElementSizeRenderer sizeRenderer = gameObject.EnsureComponent<StoryElementSizeRenderer>();
			sizeRenderer.RenderSize(Size, Element.Padding);

			// Check for text existence
			if (!Element.Text.IsEmpty) {
				Transform textTransform = new GameObject("Text").transform;
				textTransform.SetParent(transform, false);

				// In a separate child object
				StoryTextRenderer textRenderer = textTransform.gameObject.AddComponent<StoryTextRenderer>();
				textRenderer.RenderText(Element.Text, Size);

				// With either axis fitting content, the layout is rebuilt immediately so the
				// text's size shows up in sizeDelta, which is then copied into Size truncated to
				// whole pixels, e.g. 120.7 becomes 120.
				if (Size.WidthType == StoryElementSizeType.FitContent || Size.HeightType == StoryElementSizeType.FitContent) {
					RectTransform rt = GetComponent<RectTransform>();
					LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
					Size.Width = (int)rt.sizeDelta.x;
					Size.Height = (int)rt.sizeDelta.y;
				}
			}

			StoryElementTransformRenderer transformRenderer = gameObject.EnsureComponent<StoryElementTransformRenderer>();
			transformRenderer.RenderTransform(Element.Transform);

			// Check for background image
			if (Image.Sprites != null && Image.Sprites.Length > 0) {
				StoryImageResourceRenderer imageRenderer = gameObject.EnsureComponent<StoryImageResourceRenderer>();
				imageRenderer.RenderImage(Image);
			}

			// Check for background color
			if (Element.BackgroundColor.IsValid) {
				StoryColorRenderer colorRenderer = gameObject.EnsureComponent<StoryColorRenderer>();
				colorRenderer.RenderColor((Color)Element.BackgroundColor);
			}

			// Animation Effects
			List<StoryTriggeredAnimationEffect> animations = Element.Animations;
			for (var i = 0; i < animations.Count; i++) {
				StoryTriggeredAnimationEffect animation = animations[i];

				// AddComponent rather than EnsureComponent gives each animation its own renderer.
				// The index is copied into a local so each lambda captures its own value and not
				// the shared loop counter.
				StoryTriggeredAnimationEffectRenderer AnimationEffectRenderer = gameObject.AddComponent<StoryTriggeredAnimationEffectRenderer>();
				int thisAnimationIndex = i;
				AnimationEffectRenderer.RenderTriggeredAnimation(animation,
					() => OnAnimationStarted(thisAnimationIndex),
					() => OnAnimationFinished(thisAnimationIndex));
			}

			// Trigger Events
			List<StoryTriggeredAction> triggeredActions = Element.TriggeredActions;
			foreach (StoryTriggeredAction action in triggeredActions) {
				// Each action gets its own performer; the second argument is false here and true
				// for toy actions below.
				StoryTriggeredActionPerformer actionPerformer = gameObject.AddComponent<StoryTriggeredActionPerformer>();
				actionPerformer.SetupAction(action, false);
			}

			List<StoryTriggeredAction> toyActions = Element.ToyActions;
			foreach (StoryTriggeredAction toyAction in toyActions) {
				StoryTriggeredActionPerformer toyActionPerformer = gameObject.AddComponent<StoryTriggeredActionPerformer>();
				toyActionPerformer.SetupAction(toyAction, true);

				Debug.LogError("Toy Action Added: " + toyAction.Action.Type);
			}
		}

		private void OnAnimationStarted(int index) {
			StoryPlayerLogger.LogDebug(gameObject.name + ": OnAnimationStarted " + index);

			// First means index 0 in the list, not whichever animation actually starts earliest.
			bool animatingFirst = index == 0;
			if (animatingFirst) {
				StoryPlayerLogger.LogDebug(gameObject.name + ": OnFirstAnimationStarted");
				OnFirstAnimationStarted();
			}
		}

		private void OnAnimationFinished(int index) {
			StoryPlayerLogger.LogDebug(gameObject.name + ": OnAnimationFinished " + index);

			// With animations [a, b, c], only c (index 2) finishing fires OnLastAnimationFinished,
			// even if a ends later.
			bool animatingLast = index == Element.Animations.Count - 1;
			if (animatingLast) {
				StoryPlayerLogger.LogDebug(gameObject.name + ": OnLastAnimationFinished");
				OnLastAnimationFinished();
			}
		}

		public void Hide() { }
	}
}

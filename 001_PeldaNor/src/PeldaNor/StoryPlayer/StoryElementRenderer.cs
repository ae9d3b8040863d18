/*
 * Builds one story element on its GameObject by driving the other renderers in order: size, text,
 * position and rotation, background image or color, then triggered animations and actions. Size
 * must come before the transform. When text fits its content, the real size is only known after a
 * forced layout pass, and that measured size is what positions the element. Components are added
 * through EnsureComponent or reused, so the element can be rendered again, including from
 * OnValidate in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.StoryPlayer
{
    [ExecuteInEditMode]
    public class StoryElementRenderer : MonoBehaviour
    {
        public StoryElement Element;

        private void OnValidate()
        {
            Render();
        }

        public void RenderElement(StoryElement Element)
        {
            this.Element = Element;
            Render();
        }

        private void Render()
		{
			// Element must be set before this runs; a fit-content axis gets its number from the
			// layout pass below.
			StoryElementSize size = Element.EffectiveSize;
			StoryElementSizeRenderer sizeRenderer = gameObject.EnsureComponent<StoryElementSizeRenderer>();
			sizeRenderer.RenderSize(size);

			if (!Element.Text.IsEmpty)
			{
				// GetComponentInChildren also searches this object itself, so the "Text" child is
				// created only the first time.
				var TextRenderer = gameObject.GetComponentInChildren<StoryTextRenderer>();
				if (TextRenderer == null)
				{
					var child = new GameObject("Text");
					child.transform.SetParent (transform, false);
					TextRenderer = child.AddComponent<StoryTextRenderer>();
				}
				TextRenderer.RenderText(Element.Text, size);

				if (size.WidthType == StoryElementSizeType.FitContent || size.HeightType == StoryElementSizeType.FitContent)
				{
					RectTransform rt = GetComponent<RectTransform>();
					// Rebuilds the layout at once so sizeDelta holds the fitted size. Example:
					// text fitting to 512 by 96 makes the size 512 × 96, cast to int, before
					// RenderTransform uses it for offsets.
					LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
					size.Width = (int)rt.sizeDelta.x;
					size.Height = (int)rt.sizeDelta.y;
				}
			}

			StoryElementTransformRenderer transformRenderer = gameObject.EnsureComponent<StoryElementTransformRenderer>();
			transformRenderer.RenderTransform(Element.Transform, size);

			// Image and color are each applied only when present; an empty image or invalid color
			// skips that renderer entirely.
			if (!Element.BackgroundImage.IsEmpty)
			{
				StoryImageResourceRenderer ImageRenderer = gameObject.EnsureComponent<StoryImageResourceRenderer>();
				ImageRenderer.RenderImage(Element.BackgroundImage);
			}

			if (Element.BackgroundColor.IsValid)
			{
				StoryColorRenderer ColorRenderer = gameObject.EnsureComponent<StoryColorRenderer>();
				ColorRenderer.RenderColor(Element.BackgroundColor);
			}

			var TriggeredAnimations = Element.TriggeredAnimations;
			// Renderers already on the object are reused in order, and one is added only when none
			// is left, so rendering the same element twice does not duplicate its animations.
			var existingAnimationRenderers = gameObject.GetComponents<StoryTriggeredAnimationEffectRenderer>();
			int animationIndex = 0;
			foreach (StoryTriggeredAnimationEffect triggeredAnimation in TriggeredAnimations)
			{
				StoryTriggeredAnimationEffectRenderer TriggeredAnimationEffectRenderer = animationIndex < existingAnimationRenderers.Length ? existingAnimationRenderers[animationIndex] : gameObject.AddComponent<StoryTriggeredAnimationEffectRenderer>();
				animationIndex++;
				TriggeredAnimationEffectRenderer.RenderTriggeredAnimation(triggeredAnimation);
			}

			var TriggeredActions = Element.TriggeredActions;
			// Each action gets its own performer. Performers already on the object are reused in
			// order, so they do not pile up when the element is rendered again.
			var existingPerformers = gameObject.GetComponents<StoryTriggeredActionPerformer>();
			int actionIndex = 0;
			foreach (StoryTriggeredAction triggeredAction in TriggeredActions)
			{
				var performer = actionIndex < existingPerformers.Length ? existingPerformers[actionIndex] : gameObject.AddComponent<StoryTriggeredActionPerformer>();
				actionIndex++;
				performer.SetupAction (triggeredAction);
			}
		}

        public void Hide()
        {
        }
    }
}

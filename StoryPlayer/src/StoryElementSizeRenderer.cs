/*
 * Applies a StoryElementSize and padding to the element's RectTransform. Each axis is either
 * fixed, with sizeDelta set from Width or Height, or FitContent, where a ContentSizeFitter sizes
 * it to its preferred size. A HorizontalLayoutGroup carries the padding and supplies the preferred
 * size the fitter reads. RenderSize relies on Awake having cached the RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using PeldaNor.StoryPlayer;

namespace StoryPlayer {
	[RequireComponent(typeof(RectTransform))]
	public class StoryElementSizeRenderer : MonoBehaviour {
		public StoryElementSize Size;
		private StoryElementPadding Padding;
		private RectTransform RectTransform;

		private void Awake() {
			RectTransform = GetComponent<RectTransform>();
		}

		#region Initial
		public void RenderSize(StoryElementSize Size, StoryElementPadding Padding) {
			this.Size = Size;
			this.Padding = Padding;
			Render();
		}
		#endregion

		private void Render() {
			ContentSizeFitter csf = gameObject.EnsureComponent<ContentSizeFitter>();

			// Starting from the current size leaves a FitContent axis untouched until the fitter
			// recalculates it.
			Vector2 newSize = RectTransform.sizeDelta;

			// Set the fitting
			if (Size.WidthType == StoryElementSizeType.FitContent) {
				csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			} else {
				csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
				// A fixed axis also sets the fitter to Unconstrained, so the fitter stops resizing
				// that axis and the value written here stays.
				newSize.x = Size.Width;
			}

			if (Size.HeightType == StoryElementSizeType.FitContent) {
				csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			} else {
				csf.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
				newSize.y = Size.Height;
			}

			HorizontalLayoutGroup layoutGroup = gameObject.EnsureComponent<HorizontalLayoutGroup>();

			// Set the specified size
			RectTransform.sizeDelta = newSize;
			layoutGroup.padding = StoryElementPaddingUtils.ToRectOffset(Padding);
		}

		public void Hide() { }
	}
}

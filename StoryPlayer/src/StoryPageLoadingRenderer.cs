/*
 * Shows and hides a story's loading screen through scene references set on the component.
 * RenderLoading activates the container, stops any running fade and fades it in from 0 over 0.3
 * seconds. It then fills the tiled background image, activity image, background color and text
 * from the story, hiding the activity image and text when the story has none. Hide fades the
 * container out over one second and deactivates it at the end.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using PeldaNor.StoryPlayer;

namespace StoryPlayer {
	public class StoryPageLoadingRenderer : MonoBehaviour {
		public RectTransform LoadingContainer;
		public Image BackgroundImage;
		public StoryImageResourceRenderer LoadingActivityImageRenderer;
		public StoryImageResourceRenderer LoadingBackgroundImageRenderer;

		public StoryTextRenderer LoadingTextRenderer;

		/// <summary>
		/// True only once alpha is exactly 1, that is after the fade-in has finished; the container
		/// needs a CanvasGroup.
		/// </summary>
		public bool IsFullyVisible => LoadingContainer.GetComponent<CanvasGroup>().alpha == 1;

		public void RenderLoading(Story story) {
			LoadingContainer.gameObject.SetActive(true);
			CanvasGroup LoadingContainerCanvasGroup = LoadingContainer.GetComponent<CanvasGroup>();
			// Killing tweens here stops a fade-out from an earlier Hide, so its completion cannot
			// deactivate the container while it is being shown again.
			LoadingContainerCanvasGroup.DOKill();

			// Load fade start
			LoadingContainerCanvasGroup.alpha = 0;
			LoadingContainerCanvasGroup.DOFade(1, .3f);

			// Background image
			if (!story.LoadingBackgroundImage.IsEmpty) {
				ShowBackgroundImage(story.LoadingBackgroundImage);
			}

			// Activity image
			if (!story.LoadingActivityImage.IsEmpty) {
				ShowActivityImage(story.LoadingActivityImage);
			} else {
				HideActivityImage();
			}

			// Background color
			if (story.LoadingBackgroundColor.IsValid) {
				BackgroundImage.color = (Color)story.LoadingBackgroundColor;
			}

			// Text
			if (!story.LoadingText.IsEmpty) {
				StoryElementSize size = StoryElementSize.FitContent;

				LoadingTextRenderer.gameObject.SetActive(true);

				StoryElementSizeRenderer sizeRenderer = LoadingTextRenderer.gameObject.EnsureComponent<StoryElementSizeRenderer>();
				sizeRenderer.RenderSize(size, StoryElementPadding.NoPadding);

				StoryTextRenderer textRenderer = LoadingTextRenderer.gameObject.EnsureComponent<StoryTextRenderer>();
				textRenderer.RenderText(story.LoadingText, size);
			} else {
				LoadingTextRenderer.ClearText();
				LoadingTextRenderer.gameObject.SetActive(false);
			}
		}

		private void ShowBackgroundImage(StoryImageResource backgroundImage) {
			LoadingBackgroundImageRenderer.gameObject.SetActive(true);
			LoadingBackgroundImageRenderer.RenderImage(backgroundImage, true);
		}

		private void ShowActivityImage(StoryImageResource activityImage) {
			LoadingActivityImageRenderer.gameObject.SetActive(true);
			LoadingActivityImageRenderer.RenderImage(activityImage);

			StoryElementSize size = StorySizeUtils.GetSize(activityImage);

			StoryElementSizeRenderer sizeRenderer = LoadingActivityImageRenderer.gameObject.EnsureComponent<StoryElementSizeRenderer>();
			sizeRenderer.RenderSize(size, StoryElementPadding.NoPadding);
		}

		private void HideActivityImage() {
			LoadingActivityImageRenderer.gameObject.SetActive(false);
		}

		public void Hide() {
			// Hide does nothing for an inactive container; otherwise it fades out from the current
			// alpha.
			if (LoadingContainer.gameObject.activeSelf) {
				LoadingContainer.GetComponent<CanvasGroup>()
					.DOFade(0, 1)
					.OnComplete(() => {
						LoadingContainer.gameObject.SetActive(false);
					});
			}
		}
	}
}

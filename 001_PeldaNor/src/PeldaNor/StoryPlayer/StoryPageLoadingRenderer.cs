/*
 * Shows and hides the loading screen for a story. RenderLoading activates the container, fades it
 * in, and fills in whichever of the story's loading image, activity image, background color and
 * text are set. Hide fades the container out over one second and deactivates it when the fade
 * ends. LoadingContainer must carry a CanvasGroup, which both methods and IsFullyVisible read.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.StoryPlayer
{
    public class StoryPageLoadingRenderer : MonoBehaviour
    {
        public RectTransform LoadingContainer;
		public Image BackgroundImage;
		public StoryImageResourceRenderer LoadingActivityImageRenderer;
        public StoryImageResourceRenderer LoadingBackgroundImageRenderer;
		public StoryTextRenderer LoadingTextRenderer;

		public bool IsFullyVisible
		{
			get
			{
				// True only once the fade-in has reached exactly 1, not while it is still running.
				return LoadingContainer.GetComponent<CanvasGroup>().alpha == 1.0f;
			}
		}

		public void RenderLoading(Story story)
		{
			LoadingContainer.gameObject.SetActive (true);

			var canvasGroup = LoadingContainer.GetComponent<CanvasGroup> ();
			// Fades in only from fully hidden, so calling again while visible does not restart the
			// tween.
			if (canvasGroup.alpha == 0.0f) {
				canvasGroup.DOFade (1.0f, 0.3f);
			}

			if (!story.LoadingBackgroundImage.IsEmpty) 
			{
				ShowBackgroundImage (story.LoadingBackgroundImage);
			}

			if (!story.LoadingActivityImage.IsEmpty) 
			{
				ShowActivityImage (story.LoadingActivityImage);
			}

			if (story.LoadingBackgroundColor.IsValid)
			{
				BackgroundImage.color = story.LoadingBackgroundColor;
			}

			if (!story.LoadingText.IsEmpty) 
			{
				// Text is sized to fit its content before rendering, and the same size is passed
				// to the text renderer.
				var size = StoryElementSize.FitContent;

				var sizeRenderer = LoadingTextRenderer.gameObject.EnsureComponent<StoryElementSizeRenderer>();
				sizeRenderer.RenderSize (size);

				var textRenderer = LoadingTextRenderer.gameObject.EnsureComponent<StoryTextRenderer>();
				textRenderer.RenderText (story.LoadingText, size);
			}
		}

		void ShowBackgroundImage (StoryImageResource backgroundImage)
		{
			LoadingBackgroundImageRenderer.gameObject.SetActive (true);
			// The background is tiled and sized to the shared page size, like a page background.
			LoadingBackgroundImageRenderer.RenderImage (backgroundImage, true);

			StoryElementSizeRenderer sizeRenderer = LoadingBackgroundImageRenderer.gameObject.EnsureComponent<StoryElementSizeRenderer>();
			sizeRenderer.RenderSize (StoryPage.Size);
		}

		void ShowActivityImage (StoryImageResource activityImage)
		{
			LoadingActivityImageRenderer.gameObject.SetActive (true);
			LoadingActivityImageRenderer.RenderImage (activityImage);
		}

		public void Hide()
		{
			var canvasGroup = LoadingContainer.GetComponent<CanvasGroup> ();
			// Deactivation waits for the fade to finish, so the fade stays visible.
			canvasGroup.DOFade (0.0f, 1.0f).OnComplete (() => {
                LoadingContainer.gameObject.SetActive (false);
			});
		}
    }
}

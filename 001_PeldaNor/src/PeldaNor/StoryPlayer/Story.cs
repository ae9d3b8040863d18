/*
 * A serializable story: shared resources plus a page array, with wiring done when Unity
 * deserializes it. OnAfterDeserialize gives each page its index and a back-reference to the story,
 * and passes the story's text attributes to page texts and the loading text as defaults. It also
 * builds navigation button elements from the shared button images. The buttons depend on page
 * position: the first page gets next and close, the last gets previous and close, and middle pages
 * get all three, leaving out any button whose image is empty.
 */
using System.Linq;
using UnityEngine;
using AdvancedInspector;
using StoryPlayer;
using StoryPlayer.CreateYourOwnStory;

namespace PeldaNor.StoryPlayer
{
	[System.Serializable]
	public class Story: ISerializationCallbackReceiver {

		public string Name;
		public StoryType Type;
		public string GUID;
		public StoryExportSettings ExportSettings;
		public bool IgnoreLastMilestonePage;
		public StoryCustomization Customization;
		[Group("Shared")]
		public StoryAudioResource ButtonClickSound;
		[Group("Shared")]
		public StoryAudioResource BackgroundMusic;
		[Group("Shared")]
		public StoryText LoadingText;
		[Group("Shared")]
		public StoryImageResource LoadingActivityImage;
		[Group("Shared")]
		public StoryImageResource LoadingBackgroundImage;
		[Group("Shared")]
		public StoryColor LoadingBackgroundColor;
		[Group("Shared")]
		public StoryImageResource NextButton;
		[Group("Shared")]
		public StoryImageResource PreviousButton;
		[Group("Shared")]
		public StoryImageResource CloseButton;
		[Group("Shared")]
		public StoryTextAttributes TextAttributes = StoryTextAttributes.DefaultAttributes;
		
		[Constructor("StoryPageConstructor")]
		public StoryPage[] Pages;

		public int NumberOfPages {
			get {
				return Pages.Length;
			}
		}

		public StoryPage FirstPage {
			get {
				// With no pages, this indexing throws.
				return Pages[0];
			}
		}

		/// <summary>
		/// Order matters: indices must be set first, because IsFirstPage and IsLastPage in
		/// SetPagesSharedElements compare page.Index.
		/// </summary>
		public void OnAfterDeserialize()
		{
			this.SetPagesIndices();
			this.SetTextsAttributes();
			this.SetPagesSharedElements();
		}

		void SetPagesIndices()
		{
            // Each page's quiz game is also pointed back at its page, so every page needs a
            // QuizzGame object here.
            Pages.ForEach((StoryPage page, int index) => {
                page.Index = index;
				page.Story = this;
				page.QuizzGame.Page = page;
			});
		}

		void SetTextsAttributes()
		{
			// The story's attributes, combined with StoryTextAttributes.DefaultAttributes through
			// DefaultedTo, become the defaults handed to each text.
			var defaults = TextAttributes.DefaultedTo(StoryTextAttributes.DefaultAttributes);
			foreach (StoryPage page in Pages)
			{
				// Elements whose text is empty are skipped.
				var texts = page.Elements.Where(element => !element.Text.IsEmpty).Select(element => element.Text);
				foreach (StoryText text in texts)
				{
					text.SetDefaultAttributes(defaults);
				}
			}

			LoadingText.SetDefaultAttributes(defaults);
		}

		void SetPagesSharedElements() 
		{
			var nextButton = this.NextButtonElement;
			var prevButton = this.PreviousButtonElement;
			var closeButton = this.CloseButtonElement;

			// Each array is built once and shared by every page in the same position.
			var firstPageSharedElements = new StoryElement[] { nextButton, closeButton };
			var lastPageSharedElements = new StoryElement[] { prevButton, closeButton };
			var otherPagesSharedElements = new StoryElement[] { prevButton, nextButton, closeButton };

			// Removes buttons whose image was empty, because the element properties return null
			// for those.
			firstPageSharedElements = firstPageSharedElements.WithoutNull();
			lastPageSharedElements = lastPageSharedElements.WithoutNull();
			otherPagesSharedElements = otherPagesSharedElements.WithoutNull();

			foreach(StoryPage page in Pages)
			{
				// A one-page story matches IsFirstPage first, so its only page gets next and
				// close, never previous.
				if (IsFirstPage(page))
				{
					page.SharedElements = firstPageSharedElements;
				}
				else if (IsLastPage(page))
				{
					page.SharedElements = lastPageSharedElements;
				}
				else
				{
					page.SharedElements = otherPagesSharedElements;
				}
			}
		}

		bool IsFirstPage(StoryPage page)
		{
			return page.Index == 0;
		}

		bool IsLastPage(StoryPage page)
		{
			// For five pages the last index is 4.
			return page.Index == this.Pages.Length - 1;
		}

		StoryElement NextButtonElement {
			get {
				// Next sits in the bottom-right corner, 20 in from both edges, and moves forward
				// on tap, with the default touch-down and touch-up scale animations; previous and
				// close below differ only in corner and action.
				if (!NextButton.IsEmpty)
				{
					// StoryElement.Empty builds a new element on each call, so the changes below
					// do not reach other elements.
					var element = StoryElement.Empty;
					element.BackgroundImage = this.NextButton;
					element.Transform = StoryElementTransform.BottomRight(20);
					element.OnTapAction = StoryAction.GoToNextPage;
					element.OnTouchDownAnimation = StoryAnimationEffect.OnTouchDownDefaultAnimation;
					element.OnTouchUpAnimation = StoryAnimationEffect.OnTouchUpDefaultAnimation;
					return element;
				}
				return null;
			}
		}

		StoryElement PreviousButtonElement {
			get {
				if (!PreviousButton.IsEmpty)
				{
					var element = StoryElement.Empty;
					element.BackgroundImage = this.PreviousButton;
					element.Transform = StoryElementTransform.BottomLeft(20);
					element.OnTapAction = StoryAction.GoToPreviousPage;
					element.OnTouchDownAnimation = StoryAnimationEffect.OnTouchDownDefaultAnimation;
					element.OnTouchUpAnimation = StoryAnimationEffect.OnTouchUpDefaultAnimation;
					return element;
				}
				return null;
			}
		}

		StoryElement CloseButtonElement {
			get {
				if (!CloseButton.IsEmpty)
				{
					var element = StoryElement.Empty;
					element.BackgroundImage = this.CloseButton;
					element.Transform = StoryElementTransform.TopRight(20);
					element.OnTapAction = StoryAction.ExitStory;
					element.OnTouchDownAnimation = StoryAnimationEffect.OnTouchDownDefaultAnimation;
					element.OnTouchUpAnimation = StoryAnimationEffect.OnTouchUpDefaultAnimation;
					return element;
				}
				return null;
			}
		}

		/// <summary>
		/// Nothing is written back; the page wiring is rebuilt after each deserialization.
		/// </summary>
		public void OnBeforeSerialize() {
			
		}
	}

}

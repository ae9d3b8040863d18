/*
 * Shows a two-option branch choice for a StoryPath and moves the reader once an option is tapped.
 * Render asks StoryCustomizationStore which options to show and gives the first two to the option
 * renderers, which call back into SelectOption. The destination page does not depend on which
 * option was tapped. It is a random unvisited page from CanGoToPages. The move is recorded with
 * the option's IndexInArray through a dispatched action before navigation.
 */
using System.Linq;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;
using PeldaNor.StoryPlayer;

namespace StoryPlayer.CreateYourOwnStory
{
	public class StoryPathBranchChoiceRenderer : MonoBehaviour
	{
		public Text TitleRenderer;
		public StoryPathBranchChoiceOptionRenderer Option1Renderer;
		public StoryPathBranchChoiceOptionRenderer Option2Renderer;
		public RectTransform Root;

		private StoryPath path;

		private void Awake()
		{
		}

		public void Render(StoryPath path, StorySharedElements storySharedElements, StoryPage page)
		{
			this.path = path;

			var navigationStore = StoryNavigationStore.Instance;
			var customizationStore = StoryCustomizationStore.Instance;

			// Needs at least two entries. Entries 0 and 1 fill the two renderers, and any further
			// entries are not shown.
			var storyPathBranchChoiceOptionsToRender =
				customizationStore.GetPathChoiceOptionsToRender(path);
			Option1Renderer.gameObject.SetActive(true);
			Option2Renderer.gameObject.SetActive(true);

			Option1Renderer.Render(storyPathBranchChoiceOptionsToRender[0], this);
			Option2Renderer.Render(storyPathBranchChoiceOptionsToRender[1], this);

			RenderCloseButton(Root, storySharedElements.CloseButtonElement, page);
		}

		private void RenderCloseButton(RectTransform root, StoryElement element, StoryPage page)
		{
			var childGameObject = root.AddChild("Close button");
			StoryElementRenderer storyElementRenderer = childGameObject.AddComponent<StoryElementRenderer>();
			storyElementRenderer.RenderElement(element, page);
		}

		public void Unload()
		{
			path = null;
			Option1Renderer.Unload();
			Option2Renderer.Unload();
		}

		public void SelectOption(StoryPathBranchChoiceOption option)
		{
			var currentStory = StoryNavigationStore.Instance.CurrentStory;

			if (!currentStory.ButtonClickSound.IsEmpty)
			{
				StoryPersistentAudioResourcePlayer.PlayOneshot(currentStory.ButtonClickSound);
			}

			// For example, CanGoToPages [4, 7, 9] with page 7 visited leaves [4, 9]. Random.Range
			// with int arguments excludes its maximum, so index 0 or 1 is picked. If every page is
			// visited, the array is empty and indexing it throws.
			var unVisitedPages = path.CanGoToPages
				.Where(pageIndex => !StoryNavigationStore.Instance.WasPageVisited(pageIndex)).ToArray();

			var destinationPageIndex = unVisitedPages[Random.Range(0, unVisitedPages.Length)];

			// CurrentPageIndex is read here, before GoToPage changes it, so FromPage is the page
			// the choice was made on.
			SPDispatcher.Instance.Dispatch(new STORYPLAYER_CYOS_CHOOSE_PATH_BRANCH
			{
				Result = new StoryPathBranchChoiceResult
				{
					FromPage = StoryNavigationStore.Instance.CurrentPageIndex,
					WentTo = destinationPageIndex, OptionIndex = option.IndexInArray,
				}
			});

			StoryAction.GoToPage(destinationPageIndex).Perform(false);
		}
	}
}

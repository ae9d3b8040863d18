/*
 * Lets a delegate react to a page being rendered, decide whether navigation buttons start hidden,
 * and see each element renderer added.
 */
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	public interface IStoryPageRendererDelegate
	{
		bool WillRenderPage(StoryPage page);
		bool ShouldPageNavigationButtonsStartHidden(StoryPage page);
		void DidAddElementRendererToPage(StoryElementRenderer elementRenderer, StoryPage page);
	}
}

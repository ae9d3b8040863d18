/*
 * Lets a delegate answer Stop or Proceed before a page starts loading or an action is performed.
 */
using PeldaNor.StoryPlayer;
namespace StoryPlayer
{
	public enum StoryNavigationDelegateResponse
	{
		Stop,
		Proceed
	}

	public interface IStoryNavigationDelegate
	{
		StoryNavigationDelegateResponse WillStartLoadingPage(int pageIndex);
		StoryNavigationDelegateResponse WillPerformAction(StoryAction action);
	}
}

/*
 * Kinds of story action, such as page navigation, opening a video or AR, and exiting the story.
 */
using UnityEngine;

namespace StoryPlayer
{
	public enum StoryActionType
	{
		None,
		GoToPage,
		GoToNextPage,
		GoToPreviousPage,
		OpenVideo,
		ExitStory,
		ReloadPage,
		OpenAr
	}
}

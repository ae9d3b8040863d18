/*
 * Small extension helpers for story element types: a conversion from padding to a Unity
 * RectOffset, and a test for whether an element navigates when clicked.
 */
using System.Linq;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
    public static class StoryElementPaddingUtils
	{
		/// <summary>
		/// The arguments follow RectOffset's constructor order of left, right, top and bottom.
		/// </summary>
		public static RectOffset ToRectOffset(this StoryElementPadding padding) => new RectOffset(padding.Left, padding.Right, padding.Top, padding.Bottom);
	}

	public static class StoryElementUtils
	{
		/// <summary>
		/// True when any triggered action is a click that exits the story or goes to the next,
		/// previous or a given page. An element with no triggered actions returns false.
		/// </summary>
		public static bool IsNavigationButton(this StoryElement element) { return element.TriggeredActions.Any(IsNavigationActionTriggeredByTouch); }

		static bool IsNavigationActionTriggeredByTouch(StoryTriggeredAction triggeredAction)
		{
			return triggeredAction.Trigger.Type == StoryTriggerType.OnClick &&
			       (triggeredAction.Action.Type == StoryActionType.ExitStory ||
			        triggeredAction.Action.Type == StoryActionType.GoToNextPage ||
			        triggeredAction.Action.Type == StoryActionType.GoToPage ||
			        triggeredAction.Action.Type == StoryActionType.GoToPreviousPage);
		}
	}
}

/*
 * Events that can trigger story behaviour, such as entering a page, clicks, touches, or a sibling
 * finishing its animation.
 */
namespace StoryPlayer
{
	public enum StoryTriggerType
	{
		None,
		OnEnterPage,
		OnClick,
		OnTouchDown,
		OnTouchUp,
		OnSiblingElementFinishedAnimating,
		OnToyPresent
	}
}

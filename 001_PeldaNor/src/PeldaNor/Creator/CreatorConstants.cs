/*
 * Creator view states and the selectable animal types, which AR payloads also carry.
 */
namespace PeldaNor.Creator
{
	public enum CreatorState 
	{
		DRAWING_VIEW,
		MODEL_VIEW,
		SCREENSHOT_OPTIONS_VIEW
	}
	public enum AnimalType
	{
		Tiger,
		Deer,
		Elephant,
		Wolf,
		Eagle
	}
}

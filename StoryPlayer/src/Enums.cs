/*
 * Alignment options: left, center or right horizontally, and top, center or bottom vertically.
 */
namespace StoryPlayer
{
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right,
	}

	public enum VerticalAlignment
	{
		Top,
		Center,
		Bottom,
	}
}

/*
 * Fonts a story can use; None comes first, so it is the default value.
 */
using PeldaNor;

namespace PeldaNor
{
	public enum StoryFontType {
		None,
		Arial,
		Londrina,
	}
}

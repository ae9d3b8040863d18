/*
 * Whether a sprite sheet still needs slicing or comes presliced.
 */
namespace StoryPlayer
{
	public enum StorySpriteSheetType
	{
		Slice,
		Presliced
	}
}

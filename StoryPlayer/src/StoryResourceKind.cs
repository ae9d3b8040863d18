/*
 * A resource is either an image or a sound.
 */
namespace StoryPlayer
{
	public enum StoryResourceKind
	{
		Image,
		Sound
	}
}

/*
 * Kinds of animation effect, such as pop, fade, directional moves, scale and rotation.
 */
namespace StoryPlayer
{
	public enum StoryAnimationEffectType
	{
		None,
		Pop,
		Fade,
		MoveFromLeft,
		MoveFromTop,
		MoveFromRight,
		MoveFromBottom,
		Scale,
		CharByChar,
		Rotate,
		MoveBy,
	}
}

/*
 * Ways a size is given: absolute, fitted to content, or as a percentage of the parent.
 */
namespace StoryPlayer
{
	public enum StoryElementSizeType
	{
		Absolute,
		FitContent,
		ParentPercentage,
	}
}

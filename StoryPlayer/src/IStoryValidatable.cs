/*
 * Implemented by story parts that can check themselves and return a validation result.
 */
namespace StoryPlayer
{
	public interface IStoryValidatable
	{
		StoryValidationResult Validate();
	}
}

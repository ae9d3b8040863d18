using System.Collections.Generic;

namespace StoryPlayer
{
	/// <summary>
	/// The errors found by IStoryValidatable.Validate; valid when it holds none.
	/// </summary>
	public class StoryValidationResult
	{
		public List<StoryValidationError> Errors = new List<StoryValidationError>();

		public bool IsValid { get { return Errors.Count == 0; } }

		public void AddError(StoryValidationError error)
		{
			Errors.Add(error);
		}

		/// <summary>
		/// Takes in the other result's errors, each message prefixed, e.g. "Question 2 : ".
		/// </summary>
		public void CombineWith(StoryValidationResult other, string prefix)
		{
			foreach (var error in other.Errors)
			{
				Errors.Add(new StoryValidationError(prefix + error.Message));
			}
		}
	}
}

/*
 * Each class holds one message describing a story validation problem, split into errors and
 * warnings.
 */
namespace StoryPlayer
{
  public class StoryValidationError
  {
    public string Message;

    public StoryValidationError (string Message)
    {
      this.Message = Message;
    }
  }

  public class StoryValidationWarning
  {
    public string Message;

    public StoryValidationWarning (string Message)
    {
      this.Message = Message;
    }
  }
}

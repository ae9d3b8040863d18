using FluxUnity;

namespace StoryPlayer
{
    /// <summary>
    /// The story player's dispatcher: every StoryPlayer store registers here.
    /// </summary>
    public class SPDispatcher : FluxDispatcher<SPDispatcher> { }
}

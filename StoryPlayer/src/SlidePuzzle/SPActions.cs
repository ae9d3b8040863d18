using FluxUnity;

namespace StoryPlayer.SlidePuzzle
{
	public class SP_SLIDE_PIECE : IFluxAction
	{
	}

	/// <summary>
	/// Dispatched by the board once every piece is back in its place.
	/// </summary>
	public class SP_COMPLETE_PUZZLE : IFluxAction
	{
	}
}

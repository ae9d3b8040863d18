using FluxUnity;

namespace StoryPlayer.JigsawPuzzle
{
	/// <summary>
	/// Dispatched when a piece is dropped on its own place.
	/// </summary>
	public class JP_MATCH_PIECE : IFluxAction
	{
	}

	/// <summary>
	/// Dispatched when a piece is dropped anywhere else.
	/// </summary>
	public class JP_WRONG_PIECE : IFluxAction
	{
	}
}

using FluxUnity;

namespace StoryPlayer.WhacGame
{
	#region Actions
	/// <summary>
	/// Dispatched when a tap hits an item that is up.
	/// </summary>
	public class WHAC_ITEM_WHACKED : IFluxAction
	{
	}

	/// <summary>
	/// Dispatched when a tap hits an empty hole.
	/// </summary>
	public class WHAC_ITEM_MISSED : IFluxAction
	{
	}
	#endregion

	#region Events
	public class WhacAssetsLoaded : IFluxEvent { }

	public class WhacGameStarted : IFluxEvent { }

	public class WhacScoreChanged : IFluxEvent { }

	public class WhacItemMissed : IFluxEvent { }

	public class WhacGameEnded : IFluxEvent { }
	#endregion
}

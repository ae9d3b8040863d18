using UnityEngine;

namespace StoryPlayer
{
	/// <summary>
	/// Lifecycle of a mini-game, from setup to closed.
	/// </summary>
	public enum MiniGameState
	{
		None,
		Initializing,
		LoadingAssets,
		Ready,
		Playing,
		Closed
	}
}

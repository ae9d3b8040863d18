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
		// Older names of the loading steps; the stores go from Initializing to Ready, so ">= any of them" means loaded.
		LoadingAssets,
		LoadEnd,
		AssetsLoaded = LoadEnd,
		Ready,
		Playing,
		Closed
	}
}

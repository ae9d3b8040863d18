/*
 * A mini-game exposes started, won and lost events and is initialized with parameters and started
 * through separate calls.
 */
using UnityEngine.Events;

namespace StoryPlayer 
{
	public interface IGameAsset
	{
		UnityEvent OnGameStarted { get; }
		UnityEvent OnGameWon { get; }
		UnityEvent OnGameLost { get; }

		void InitializeGame (IGameParams gParams);
		void StartGame ();
	}
}

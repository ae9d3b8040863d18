/*
 * Adapts WhacGameStore to IGameAsset: its events are the store's own, InitializeGame loads the
 * store's assets, and StartGame activates the store's object before starting it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace StoryPlayer.WhacGame
{
	public class WhacGameAsset : MonoBehaviour, IGameAsset
	{
		public WhacGameStore Store;

		public UnityEvent OnGameStarted => Store.OnGameStarted;
		public UnityEvent OnGameWon => Store.OnGameEnded;
		public UnityEvent OnGameLost => Store.OnGameLost;

		public void InitializeGame(IGameParams gParams)
		{
			Store.LoadAssets(gParams as WhacGameParams);
		}

		public void StartGame()
		{
			Store.gameObject.SetActive(true);
			Store.StartGame();
		}
	}
}

/*
 * Exposes DAStore through IGameAsset. InitializeGame hands the params to the store's LoadAssets,
 * StartGame activates the store's object and starts it, and the game events are the store's own
 * UnityEvents.
 */
using UnityEngine;
using UnityEngine.Events;

namespace StoryPlayer.DrawingActivity
{
	public class DAGameAsset : MonoBehaviour, IGameAsset
	{
		public DAStore Store;
		public bool Active { get; private set; }

		public UnityEvent OnGameStarted { get { return Store.OnGameStarted; } }
		public UnityEvent OnGameWon { get { return Store.OnGameEnded; } }
		public UnityEvent OnGameLost { get { return Store.OnGameLost; } }

		public void InitializeGame(IGameParams gParams)
		{
			Store.LoadAssets(gParams as DAGameParams);
		}

		public void StartGame()
		{
			Store.gameObject.SetActive(true);

			Store.StartGame();
		}
	}
}

/*
 * Connects JigsawPuzzleStore to IGameAsset by exposing the store's UnityEvents and forwarding
 * initialize and start calls. InitializeGame must come first, because the store refuses to start
 * before its assets are loaded.
 */
using UnityEngine;
using UnityEngine.Events;
using FluxUnity;




namespace StoryPlayer.JigsawPuzzle
{
    /// <summary>
    /// Settings for the Jigsaw Puzzle Minigame
    /// </summary>
    public class JigsawPuzzleGameAsset : MonoBehaviour, IGameAsset
    {
        #region Public Properties

        public JigsawPuzzleStore Store;

        public UnityEvent OnGameStarted { get { return Store.OnGameStarted; } }

        public UnityEvent OnGameWon { get { return Store.OnGameEnded; } }

        public UnityEvent OnGameLost { get { return Store.OnGameLost; } }

        public bool Active { get; private set; }

        #endregion

        #region IGameAsset 

        public void InitializeGame(IGameParams gParams)
        {
            // Params of any other type reach LoadAssets as null.
            Store.LoadAssets(gParams as JigsawPuzzleGameParams);
        }

        public void StartGame()
        {
            Store.gameObject.SetActive(true);
            Store.StartGame();
        }

        #endregion
    }
}

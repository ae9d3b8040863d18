/*
 * Adapts a QuizGameStore to IGameAsset. Each event property forwards to the store's own
 * UnityEvent, so listeners attach directly to the store. Initialisation and start calls are passed
 * on in order: load assets, then activate and start.
 */
using StoryPlayer;
using UnityEngine;
using UnityEngine.Events;

namespace StoryPlayer
{
    public class QuizGameAsset : MonoBehaviour, IGameAsset
    {
        public QuizGameStore Store;

        public UnityEvent OnGameStarted { get { return Store.OnGameStarted; } }
        /// <summary>
        /// "Won" maps to the store's OnGameEnded event.
        /// </summary>
        public UnityEvent OnGameWon { get { return Store.OnGameEnded; } }
        public UnityEvent OnGameLost { get { return Store.OnGameLost; } }
        public UnityEvent OnWrongAnswer { get { return Store.OnWrongAnswer; } }
        public UnityEvent OnNextQuestion { get { return Store.OnNextQuestion; } }
        public UnityEvent OnCorrectAnswer { get { return Store.OnCorrectAnswer; } }
        public UnityEvent OnExtraInfoStartedShowing { get { return Store.OnExtraInfoStartedShowing; } }
        public UnityEvent OnExtraInfoFinishedShowing { get { return Store.OnExtraInfoFinishedShowing; } }

        public bool Active { get; private set; }

        private void Start()
        {
        }

        public void InitializeGame(IGameParams gParams)
        {
            // The "as" cast gives null when the params are not QuizGameParams, and that null is
            // passed on to LoadAssets.
            Store.LoadAssets(gParams as QuizGameParams);
        }

        public void StartGame()
        {
            // The store object is activated before StartGame, so its components are enabled when
            // the game begins.
            Store.gameObject.SetActive(true);
            Store.StartGame();
        }
    }
}

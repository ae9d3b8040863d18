using PeldaNor;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// This class will be instantiated
    /// only once per game. 
    /// Here we need to load the global data from Hub Assets
    /// Which normally should only be loaded ONCE not every
    /// time the minigame gets instantiated.
    /// Then we will call start game <br/>
    /// </summary>
    [PrefabSettings("quizgameprefab", false)]
    public class QuizGameAsset : AssetSingleton<QuizGameAsset>
    {
        /// <summary>
        /// Stores main obeserver for mini game
        /// </summary>
        public QuizGameStore Store;

        public bool Active { get; private set; }
	
        /// <summary>
        /// Use this for initialization
        /// </summary>
        private void Start()
        {
        }
        /// <summary>
        /// Loads the parameters into the store without starting play; StartGame must follow, or the
        /// store stays in Initializing and ignores every answer action.
        /// </summary>
        public void InitializeGame(QuizGameParams gParams)
        {
            Store.LoadAssets(gParams);
        }

        /// <summary>
        /// The store object is activated before StartGame so that its state is set to Playing and
        /// its events reach listeners that are already alive.
        /// </summary>
        public void StartGame()
        {
            Store.gameObject.SetActive(true);
            //Start game at first phase here.
            Store.StartGame();
        }
    }
}

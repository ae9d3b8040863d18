/*
 * Exposes the slide puzzle through the generic game-asset interface, forwarding initialization and
 * start to the store and passing the store's UnityEvents on as its own.
 */
using UnityEngine;
using UnityEngine.Events;

namespace StoryPlayer.SlidePuzzle
{
    public class SlidePuzzleGameAsset : MonoBehaviour,  IGameAsset
    {
        #region Vars

        public SlidePuzzleStore Store;

        #endregion
        
        #region Properties
        
        public UnityEvent OnGameStarted => Store.OnGameStarted;
        public UnityEvent OnGameWon => Store.OnGameEnded;
        public UnityEvent OnGameLost => Store.OnGameLost;
        public bool Active { get; private set; }

        #endregion
        
        #region API
        
        public void InitializeGame (IGameParams gParams)
        {
            // gParams must be a SlidePuzzleGameParams; any other type becomes null through the as
            // cast.
            Store.LoadAssets (gParams as SlidePuzzleGameParams);
        }
        
        public void StartGame()
        {
            // The store object is activated first; StartGame then needs the Ready state that
            // LoadAssets sets.
            Store.gameObject.SetActive (true);
            Store.StartGame();
        }
        
        #endregion
    }
}

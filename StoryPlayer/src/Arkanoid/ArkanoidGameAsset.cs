/*
 * Adapts the Arkanoid store to the IGameAsset contract, and each event property returns the
 * matching UnityEvent held by Store, so listeners attach to the store's own events. InitializeGame
 * hands the parameters to the store's asset loading before StartGame runs, and StartGame activates
 * the store's GameObject before telling it to start.
 */
using UnityEngine;
using UnityEngine.Events;

namespace StoryPlayer.Arkanoid
{
    public class ArkanoidGameAsset : MonoBehaviour, IGameAsset
    {
        public ArkanoidStore Store;

        #region Main Events

        public UnityEvent OnGameStarted
        {
            get
            {
                return Store.OnGameStarted;
            }
        }

        public UnityEvent OnGameWon
        {
            get
            {
                return Store.OnGameWon;
            }
        }

        public UnityEvent OnGameLost
        {
            get
            {
                return Store.OnGameLost;
            }
        }

        public UnityEvent OnBallLost
        {
            get
            {
                return Store.OnBallLost;
            }
        }

        public UnityEvent OnBlockDestroyed
        {
            get
            {
                return Store.OnBlockDestroyed;
            }
        }

        public bool Active
        {
            get;
            private set;
        }

        #endregion

        void Start()
        {

        }

        public void InitializeGame(IGameParams gParams)
        {
            // A params object of any other type reaches LoadAssets as null through the as-cast.
            Store.LoadAssets(gParams as ArkanoidGameParams);
        }

        public void StartGame()
        {
            Store.gameObject.SetActive(true);
            Store.StartGame();
        }       

    }

}

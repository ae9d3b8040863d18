/*
 * Adapts the Arkanoid store to the IGameAsset interface. Each event property hands back the
 * store's own UnityEvent, so listeners attach directly to the store, and the init and start calls
 * are forwarded to it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace StoryPlayer
{
    public class ArkanoidGameAsset : MonoBehaviour, IGameAsset
    {

        public ArkanoidStore Store;

        #region IGameAsset implementation

        public UnityEvent OnGameStarted
        {
            get
            {
                return Store.OnGameStarted;
            }
        }

        public UnityEvent OnGameEnded
        {
            get
            {
                return Store.OnGameEnded;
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

        public bool Active {
            get;
            private set;
        }

        private void Start() {
        }
        
        public void InitializeGame(IGameParams gParams)
        {
            // The as cast yields null for any other params type, and that null is what reaches the
            // store.
            Store.LoadAssets(gParams as ArkanoidGameParams);
        }
        
        public void StartGame()
        {
            // The store's object is activated before its StartGame runs.
            Store.gameObject.SetActive(true);
            Store.StartGame();
        }

        #endregion
    }
}

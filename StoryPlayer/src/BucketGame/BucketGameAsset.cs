/*
 * Adapts a BucketGameStore to IGameAsset: the event properties pass straight through to the
 * store's events, InitializeGame hands the parameters to the store's asset loading, and StartGame
 * activates the store's object before starting it.
 */
using UnityEngine;

namespace StoryPlayer.BucketGame {
    public class BucketGameAsset : MonoBehaviour, IGameAsset {

        public BucketGameStore Store;

        public UnityEngine.Events.UnityEvent OnGameStarted {
            get {
                return Store.OnGameStarted;
            }
        }
        public UnityEngine.Events.UnityEvent OnGameWon {
            get {
                // Winning is reported through the store's OnGameEnded event.
                return Store.OnGameEnded;
            }
        }
        public UnityEngine.Events.UnityEvent OnGameLost {
            get {
                return Store.OnGameLost;
            }
        }
        public MyBoolEvent OnItemCatch {
            get { return Store.OnItemCatch; }
        }
        public MyBoolEvent OnItemLost {
            get { return Store.OnItemLost; }
        }

        public bool Active {
            get; private set;
        }

        public void InitializeGame(IGameParams gParams) {
            // Parameters of any other type become null through the as cast.
            Store.LoadAssets(gParams as BucketGameParams);
        }

        public void StartGame() {
            Store.gameObject.SetActive(true);
            Store.StartGame();
        }
    }
}

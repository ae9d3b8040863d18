/*
 * Acts as the bucket minigame's entry object. Its event properties hand out the Store's own
 * UnityEvents, so listeners attach directly to the store. InitializeGame forwards the params to
 * Store.LoadAssets, and StartGame activates the store's GameObject before calling its StartGame.
 */
using UnityEngine;
using UnityEngine.Events;

namespace StoryPlayer
{

    public class BucketGameAsset : MonoBehaviour, IGameAsset
    {
        public BucketGameStore Store;

        public UnityEvent OnGameStarted
        {
            get { return Store.OnGameStarted; }
        }

        public UnityEvent OnGameEnded
        {
            get { return Store.OnGameEnded; }
        }

        public MyBoolEvent OnItemCatch
        {
            get { return Store.OnItemCatch; }
        }

        public MyBoolEvent OnItemLost
        {
            get { return Store.OnItemLost; }
        }

        public bool Active { get; private set; }

        // Use this for initialization
        void Start()
        {

        }

       

        public void InitializeGame(IGameParams gParams)
        {
            // The as cast turns any other IGameParams into null.
            Store.LoadAssets(gParams as BucketGameParams);


            
        }


        public void StartGame()
        {
            Store.gameObject.SetActive(true);
            Store.StartGame();
        }
    }
}

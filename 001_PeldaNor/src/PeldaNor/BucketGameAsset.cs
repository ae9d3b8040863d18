using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// Early tester with all settings for the falling game.
    /// </summary>
    [PrefabSettings("bucketgameprefab", false)]
    public class BucketGameAsset : AssetSingleton<BucketGameAsset>
    {
        public bool Active { get; private set; }

        public BucketGameStore Store;

        private void Start()
        {

        }

        /// <summary>
        /// InitializeGame must run before StartGame to give the store its assets.
        /// </summary>
        public void InitializeGame(BucketGameParams gParams)
        {
            Store.LoadAssets(gParams); //Load assets
        }

        /// <summary>
        /// The store object is activated before StartGame so that it runs on an active object.
        /// </summary>
        public void StartGame()
        {
            Store.gameObject.SetActive(true);
            Store.StartGame();
        }
    }
}

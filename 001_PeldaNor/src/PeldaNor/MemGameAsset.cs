/*
 * Loadable singleton wrapper around a MemGameStore. InitializeGame hands the parameters to the
 * store, and StartGame activates the store's GameObject before switching it to Playing.
 */
using UnityEngine;

namespace PeldaNor
{
    [PrefabSettings("memgameprefab", false)]
    public class MemGameAsset : AssetSingleton<MemGameAsset>
    {
        public bool Active { get; private set; }
        public MemGameStore Store;

        // Use this for initialization
        void Start()
        {
        }

        public void InitializeGame(MemGameParams gParams)
        {
            Store.LoadAssets(gParams);
        }

        public void StartGame()
        {
            Store.gameObject.SetActive(true);
            Store.StartGame();
        }
    }
} // namespace

/*
 * Entry component that forwards game parameters to its ArkanoidStore, then activates the store's
 * object and starts it; InitializeGame must run first.
 */
using UnityEngine;

namespace PeldaNor
{
    public class ArkanoidGameAsset : MonoBehaviour
    {
        public bool Active { get; private set; }

        public ArkanoidStore Store;

        private void Start()
        {

        }

        public void InitializeGame(ArkanoidGameParams gParams)
        {
            Store.LoadAssets(gParams); //Load assets
        }

        public void StartGame()
        {
            Store.gameObject.SetActive(true);
            Store.StartGame();
        }
    }
}

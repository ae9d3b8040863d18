/*
 * Exposes the memory game's store through IGameAsset. Each event property returns the store's own
 * UnityEvent, InitializeGame forwards the params to LoadAssets, and StartGame activates the
 * store's object before starting play.
 */
using UnityEngine;
using UnityEngine.Events;

namespace StoryPlayer.MemoryGame {
public class MemGameAsset : MonoBehaviour, IGameAsset {

    public MemGameStore Store;
    
    public UnityEvent OnGameStarted {
        get {
            return Store.OnGameStarted;
        }
    }

    public UnityEvent OnGameWon
    {
        get
        {
            return Store.OnGameEnded;
        }
    }

    public UnityEvent OnGameLost
    {
        get
        {
            return Store.OnGameLost;
        }
    }

    /// <summary>
    /// Returns the store's OnUnlockSuccess, which is invoked with true on a match and false on a
    /// failed unlock.
    /// </summary>
    public MyBoolEvent OnWrongAnswer
    {
        get
        {
            return Store.OnUnlockSuccess;
        }
    }

    public bool Active { get; private set; }

    public void InitializeGame(IGameParams gParams) {
        // The as cast yields null for any other params type, and LoadAssets then fails on its
        // first field read.
        Store.LoadAssets(gParams as MemGameParams);
    }

    public void StartGame() {
        Store.gameObject.SetActive(true);
        Store.StartGame();
    }
}
}

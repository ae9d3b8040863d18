/*
 * Test driver that spawns the Arkanoid game prefab and copies its inspector-assigned sprites,
 * difficulty, score display and audio clips into an ArkanoidGameParams. It then initializes and
 * starts the game and destroys itself. The remaining public methods are event hooks that only log.
 */
using PeldaNor;
using PeldaNor.StoryPlayer;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArkanoidTester : MonoBehaviour
{
    public ArkanoidGameAsset GamePrefab;

    public Sprite BlockSprite;

    public Sprite BarSprite;

    public Sprite BallSprite;

    public MinigameDifficulty Difficulty;

    public StoryElementTransform ScoreTransform;

    public StoryElement ScoreTextElement;

    public AudioClip BallColisionClip;

    public AudioClip BlockDestroyedClip;

    public AudioClip LostBallClip;

    public AudioClip VictoryClip;

    public void StartGame()
    {
        StartCoroutine(LoadAndStartGame());
    }

    /// <summary>
    /// Yields one frame after Instantiate so the new game's own startup code runs before
    /// InitializeGame loads assets. InitializeGame must come before StartGame, because the store
    /// refuses to start unless loading assets has put it in the Ready state.
    /// </summary>
    private IEnumerator LoadAndStartGame()
    {
        ArkanoidGameAsset game = Instantiate(GamePrefab);

        yield return null;

        ArkanoidGameParams gParams = new ArkanoidGameParams();

        gParams.BlockSprite = BlockSprite;
        gParams.BarSprite = BarSprite;
        gParams.BallSprite = BallSprite;
        gParams.Difficulty = Difficulty;
        gParams.ScoreTransform = ScoreTransform;
        gParams.ScoreTextElement = ScoreTextElement;
        gParams.BallColisionClip = BallColisionClip;
        gParams.BlockDestroyedClip = BlockDestroyedClip;
        gParams.LostBallClip = LostBallClip;
        gParams.VictoryClip = VictoryClip;

        game.InitializeGame(gParams);

        game.StartGame();

        // Removes only this tester object; the instantiated game keeps running.
        Destroy(gameObject);
    }

    public void GameStartedEvent()
    {
        Debug.LogError("[EVENT] Game Started");
    }

    public void GameEndedEvent()
    {
        Debug.LogError("[EVENT] Game Ended");
    }

    public void CatchedObjectEvent(bool value)
    {
        Debug.LogError("[EVENT] Catched item. Was bad: " + value);
    }

    public void ObjectFellEvent(bool value)
    {
        Debug.LogError("[EVENT] Missed item. Was bad: " + value);
    }

    
}

/*
 * Test harness for the memory game. After the MemGameAsset singleton exists, it passes the
 * inspector card images, back image and clips in a MemGameParams. It then initializes the game,
 * attaches logging listeners to the store's events and starts play.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PeldaNor;
using PeldaNor.StoryPlayer;

public class MemGameTester : MonoBehaviour {
    public Sprite BackgroundImage;
	public List<Sprite> CardImages;
	public Sprite BackImage;
    public PeldaNor.AudioClipSetting MatchClip;
    public PeldaNor.AudioClipSetting WrongClip;
    public PeldaNor.AudioClipSetting VictoryClip;
    public PeldaNor.AudioClipSetting TurnClip;

	public void StartGame(){
		StartCoroutine(LoadAndStartGame());
	}

	IEnumerator LoadAndStartGame(){
		var result = this.StartCoroutine<MemGameAsset>(AssetSingleton<MemGameAsset>.WaitForInstance());
		yield return result.coroutine;

        // MemGameStore takes the number of pairs from CardImages.Count, so each sprite in
        // CardImages becomes one matching pair on the board.
        MemGameParams gParams = new MemGameParams()
        {
            BackImage = BackImage,
            CardImages = CardImages,
            MatchClip = MatchClip,
            WrongClip = WrongClip,
            VictoryClip = VictoryClip,
            TurnClip = TurnClip
        };
		// Initialize game
		MemGameAsset.Instance.InitializeGame (gParams);

		// Attach listeners
		MemGameAsset.Instance.Store.OnGameStarted.AddListener (GameStartedEvent);
		// Listeners are added after InitializeGame but before StartGame, so the OnGameStarted
		// invoked by the store's StartGame reaches GameStartedEvent.
		MemGameAsset.Instance.Store.OnGameEnded.AddListener (GameEndedEvent);
		MemGameAsset.Instance.Store.OnItemCatch.AddListener (CatchedObjectEvent);
		MemGameAsset.Instance.Store.OnItemLost.AddListener (ObjectFellEvent);
		// Start the game
		MemGameAsset.Instance.StartGame();
	}

	public void GameStartedEvent(){
		Debug.LogError ("[EVENT] Game Started");
	}

	public void GameEndedEvent(){
		Debug.LogError ("[EVENT] Game Ended");
	}

	public void CatchedObjectEvent(bool value){
		Debug.LogError ("[EVENT] Catched item. Was bad: " + value);
	}

	public void ObjectFellEvent(bool value){
		Debug.LogError ("[EVENT] Missed item. Was bad: " + value);
	}
}

/*
 * Test harness for the bucket game. On StartGame it waits for the BucketGameAsset singleton to
 * exist, copies its inspector values into a BucketGameParams and initializes the game with them.
 * It then hooks four logging listeners onto the store's events and starts play. The listeners are
 * attached before StartGame, so the start event reaches GameStartedEvent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PeldaNor;
using PeldaNor.StoryPlayer;

public class BucketTester : MonoBehaviour {
	public Sprite BackImage;
	public List<Sprite> PaddleImages;
	public float Delay;
	public int TargetScore;
	public List<Sprite> GoodImages;
	public List<Sprite> BadImages;
	public MinigameDifficulty Difficulty;
	public AudioClipSetting BackSound;
	public StoryElementTransform scoreTransform;
	public StoryElement ScoreTextElement;
	public AudioClipSetting GoodPopClip;
	public AudioClipSetting BadPopClip;
	public AudioClipSetting VictoryClip;

	public void StartGame(){
		StartCoroutine(LoadAndStartGame());
	}

	IEnumerator LoadAndStartGame(){
		// WaitForInstance runs as a nested coroutine. Yielding its coroutine handle suspends this
		// method until the asset singleton is available, so Instance is usable below.
		var result = this.StartCoroutine<BucketGameAsset>(AssetSingleton<BucketGameAsset>.WaitForInstance());
		yield return result.coroutine;

		// Prepare game params
		AnimatedSprite aSprite = new AnimatedSprite ();
		// The paddle frames and the seconds between frames travel together in one AnimatedSprite,
		// which the store hands to the paddle renderer.
		aSprite.SpriteList = PaddleImages;
		aSprite.Delay = Delay;

		var gParams = new BucketGameParams () {
			AnimatedSprite = aSprite,
			BadImages = BadImages,
			ScoreTextElement = ScoreTextElement,
			ScoreTransform = scoreTransform,
			TargetScore = TargetScore,
			Difficulty = Difficulty,
			GoodImages = GoodImages,
			GoodPopClip = GoodPopClip,
			BadPopClip = BadPopClip,
			VictoryClip = VictoryClip
		};

		// Initialize game
		BucketGameAsset.Instance.InitializeGame (gParams);

		// Attach listeners
		BucketGameAsset.Instance.Store.OnGameStarted.AddListener (GameStartedEvent);
		BucketGameAsset.Instance.Store.OnGameEnded.AddListener (GameEndedEvent);
		BucketGameAsset.Instance.Store.OnItemCatch.AddListener (CatchedObjectEvent);
		BucketGameAsset.Instance.Store.OnItemLost.AddListener (ObjectFellEvent);

		// Start the game
		BucketGameAsset.Instance.StartGame();
	}

	public void GameStartedEvent(){
		Debug.LogError ("[EVENT] Game Started");
	}

	public void GameEndedEvent(){
		Debug.LogError ("[EVENT] Game Ended");
	}

	/// <summary>
	/// The bool is the caught item's bad flag as passed on by the store, not whether the catch
	/// succeeded.
	/// </summary>
	public void CatchedObjectEvent(bool value){
		Debug.LogError ("[EVENT] Catched item. Was bad: " + value);
	}

	public void ObjectFellEvent(bool value){
		Debug.LogError ("[EVENT] Missed item. Was bad: " + value);
	}
}

/*
 * Runs a jigsaw puzzle from Inspector settings. StartGame instantiates the game prefab, passes the
 * grid size, image, transparency, difficulty and sounds to InitializeGame, and attaches debug logs
 * to the store's game and placement events. A coroutine then starts the game shortly afterwards
 * and deactivates the tester.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;

namespace StoryPlayer
{
	namespace JigsawPuzzle
	{
		public class JigsawPuzzleTester : MonoBehaviour
		{
			public int PuzzleColumns;
			public int PuzzleRows;

			public JigsawPuzzleGameAsset GamePrefab;
			public Sprite PuzzleImage;
			public float BackgroundTransparency = 0.25f;
			public MinigameDifficulty Difficulty;

			public Font ScoreFont;
			public Color ScoreColor;

			public AudioClip PickPieceSound;
			public AudioClip MatchPieceSound;
			public AudioClip MoveBackPieceSound;
			public AudioClip CompletePuzzleSound;

			public void StartGame()
			{
				JigsawPuzzleGameAsset newGame = Instantiate(GamePrefab);

				var gameParams = new JigsawPuzzleGameParams()
				{
					PuzzleColumns = this.PuzzleColumns,
					PuzzleRows = this.PuzzleRows,
					PuzzleImage = this.PuzzleImage,
					BackgroundTransparency = this.BackgroundTransparency,
					Difficulty = this.Difficulty,
					PickPieceSound = this.PickPieceSound,
					MatchPieceSound = this.MatchPieceSound,
					MoveBackPieceSound = this.MoveBackPieceSound,
					CompletePuzzleSound = this.CompletePuzzleSound
				};

				newGame.InitializeGame(gameParams);

				// These listeners are attached before the delayed StartGame runs.
				newGame.Store.OnGameStarted.AddListener (() => { Debug.Log("[EVENT] GAME STARTED"); });
				newGame.Store.OnGameEnded.AddListener (() => { Debug.Log("[EVENT] GAME ENDED"); });
				newGame.Store.OnPiecePlacedSuccess.AddListener (() => { Debug.Log("[EVENT] PIECE PLACEMENT - SUCCESS"); });
				newGame.Store.OnPiecePlacedFailed.AddListener (() => { Debug.Log("[EVENT] PIECE PLACEMENT - FAIL"); });

				StartCoroutine(DelayedStart(newGame));
			}

			private IEnumerator DelayedStart(JigsawPuzzleGameAsset game)
			{
				// A yield always resumes on a later frame, so InitializeGame and StartGame never
				// run in the same frame.
				yield return new WaitForSeconds(0.015f);
				game.StartGame();
				// The tester hides itself once the game is running.
				gameObject.SetActive(false);
			}
		}
	}
}

/*
 * Keeps the whac-a-mole game's state and moves it from None through Initializing and Ready to
 * Playing and Closed. LoadAssets copies the params and ends in Ready. StartGame needs Ready and
 * sets Playing. OnDispatch turns whack and miss actions into score, sounds and events until the
 * target score is met. Observers hear of each change through EmitChanges, and the board reads
 * GameState, ItemUpTime and Items from here.
 */
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using UnityEngine.Events;

namespace StoryPlayer.WhacGame
{
	/// <summary>
	/// State of the whac-a-mole game: the score, the items and how long one stays up.
	/// </summary>
	public class WhacGameStore : FluxBaseMonoBehaviourStore<WhacGameStore>
	{
		#region Vars
		public Canvas GameCanvas;
		public AudioSource GameAudioSource;

		public UnityEvent OnGameStarted;
		public UnityEvent OnGameLost;
		public UnityEvent OnGameEnded;
		#endregion

		#region Properties
		public override int FluxStoreID => (int) SPStoreType.WhacGame;

		public override IFluxDispatcher Dispatcher => FluxDispatcher<SPDispatcher>.Instance;

		public MiniGameState GameState { get; private set; }
		public int Score { get; private set; }
		public int TargetScore { get; private set; }
		public int ItemScorePoints { get; private set; }
		public List<WhackItem> Items { get; private set; }
		public Vector2 ItemScale { get; private set; }
		public Vector2 BackLayerScale { get; private set; }
		public GameTextAttributes ScoreAttributes { get; private set; }
		public AudioClip WhackItemClip { get; private set; }
		public AudioClip MissItemClip { get; private set; }
		public AudioClip VictoryClip { get; private set; }
		public bool ShowOnBoarding { get; private set; }

		/// <summary>
		/// Seconds an item stays up, shorter on a harder game.
		/// </summary>
		public float ItemUpTime { get; private set; }
		#endregion

		#region API
		protected override void Initialize()
		{
			// Nothing can start until LoadAssets moves the state to Ready.
			GameState = MiniGameState.None;
			if (GameCanvas != null)
				GameCanvas.worldCamera = Camera.main;
		}

		public void LoadAssets(WhacGameParams gParams)
		{
			GameState = MiniGameState.Initializing;
			Items = gParams.ItemsSprites;
			// Target and points are at least 1, so a value of 0 or less becomes 1 and every whack
			// raises the score.
			TargetScore = Mathf.Max(1, gParams.TargetScore);
			ItemScorePoints = Mathf.Max(1, gParams.ItemScorePoints);
			ItemScale = gParams.ItemScale;
			BackLayerScale = gParams.BackLayerScale;
			ScoreAttributes = gParams.ScoreAttributes;
			WhackItemClip = gParams.WhackItemClip;
			MissItemClip = gParams.MissItemClip;
			VictoryClip = gParams.VictoryClip;
			ShowOnBoarding = gParams.ShowOnBoarding;
			// Each difficulty step takes 0.4 s off 2 s: a value of 0 gives 2 s, and a value of 2
			// gives 1.2 s.
			ItemUpTime = 2f - 0.4f * (int) gParams.Difficulty;
			Score = 0;

			GameState = MiniGameState.Ready;
			EmitChanges(new WhacAssetsLoaded());
		}

		public void StartGame()
		{
			// A second call while playing is also refused, since the state is no longer Ready.
			if (GameState != MiniGameState.Ready)
			{
				Debug.LogError("Tried to start game without initializing it");
				return;
			}

			GameState = MiniGameState.Playing;
			OnGameStarted?.Invoke();
			EmitChanges(new WhacGameStarted());
		}

		/// <summary>
		/// A whack scores, a miss only plays its sound; both count only while playing. Reaching the
		/// target score wins.
		/// </summary>
		public override void OnDispatch(IFluxAction action)
		{
			// Taps before the start or after the win change nothing.
			if (GameState != MiniGameState.Playing)
				return;

			if (action is WHAC_ITEM_WHACKED)
			{
				Score += ItemScorePoints;
				PlayOneShot(WhackItemClip);
				EmitChanges(new WhacScoreChanged());

				// For example, a target of 10 at 3 points a whack wins on the fourth whack, at a
				// score of 12.
				if (Score >= TargetScore)
				{
					// The state is set to Closed before the events go out, so taps from then on no
					// longer count.
					GameState = MiniGameState.Closed;
					PlayOneShot(VictoryClip);
					OnGameEnded?.Invoke();
					EmitChanges(new WhacGameEnded());
				}
			}
			else if (action is WHAC_ITEM_MISSED)
			{
				PlayOneShot(MissItemClip);
				EmitChanges(new WhacItemMissed());
			}
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip != null && GameAudioSource != null)
				GameAudioSource.PlayOneShot(clip);
		}
		#endregion
	}
}

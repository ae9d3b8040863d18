/*
 * Holds the slide puzzle's settings and game state and reports changes to observers such as the
 * board renderer. LoadAssets copies the clamped params and moves the state from Initializing to
 * Ready. StartGame moves Ready to Playing, and a dispatched SP_COMPLETE_PUZZLE moves Playing to
 * Closed. Each step emits an event to observers, and starting and ending also invoke the
 * UnityEvents that the game asset exposes.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.Events;

namespace StoryPlayer.SlidePuzzle
{
	public class SlidePuzzleStore : FluxBaseMonoBehaviourStore<SlidePuzzleStore>
	{	
		#region Vars
		
		public Canvas GameCanvas;
		public AudioSource GameAudioSource;
		
		#endregion
		
		#region Properties

		/// <summary>
		/// The id this store uses with the Flux dispatcher.
		/// </summary>
		public override int FluxStoreID => 9;

		public override IFluxDispatcher Dispatcher => FluxDispatcher<SPDispatcher>.Instance;
		public int PuzzleColumns { get; private set; }
		public int PuzzleRows { get; private set; }
		public MiniGameState GameState { get; private set; }
		public Sprite PuzzleImage { get; private set; }
		public float BackgroundTransparency { get; private set; }
		public Color PieceBorderColor { get; private set; }
		public AudioClip ChoosePieceSound { get; private set; }
		public AudioClip SwapPieceSound { get; private set; }
		public AudioClip CompletePuzzleSound { get; private set; }
		public AudioClip ScramblePuzzleSound { get; private set; }
		
		public bool ShowOnBoarding { get; private set; }

		public UnityEvent OnGameStarted;
		public UnityEvent OnGameLost;
		public UnityEvent OnGameEnded;
		#endregion
		
		#region API

		protected override void Initialize ()
		{
			GameState = MiniGameState.None;
			// Needs Camera.main to exist when the store initializes; the canvas renders through
			// that camera.
			GameCanvas.worldCamera = Camera.main;
		}

		public void LoadAssets (SlidePuzzleGameParams gParams)
		{
			GameState = MiniGameState.Initializing;

			// The clamp is written back into the caller's params, so a request for 1 column or 12
			// rows reads 2 or 10 there too.
			gParams.PuzzleColumns = Mathf.Clamp (gParams.PuzzleColumns, 2, 10);
			gParams.PuzzleRows = Mathf.Clamp (gParams.PuzzleRows, 2, 10);
			
			PuzzleColumns = gParams.PuzzleColumns;
			PuzzleRows = gParams.PuzzleRows;
			PuzzleImage = gParams.PuzzleImage;
			BackgroundTransparency = gParams.BackgroundTransparency;
			PieceBorderColor = gParams.PieceBorderColor;
			ChoosePieceSound = gParams.ChoosePieceSound;
			// The params field SlidePieceSound becomes SwapPieceSound here.
			SwapPieceSound = gParams.SlidePieceSound;
			CompletePuzzleSound = gParams.CompletePuzzleSound;
			ScramblePuzzleSound = gParams.ScramblePuzzleSound;
			ShowOnBoarding = gParams.ShowOnBoarding;
 
			// Ready is set before the event, so observers that read GameState during Refresh
			// already see it.
			GameState = MiniGameState.Ready;
			EmitChanges (new SlidePuzzleAssetsLoaded());
		}

		/// <summary>
		/// Receives actions emitted by the centralized dispatcher
		/// </summary>
		/// <param name="action"></param>
		public override void OnDispatch (IFluxAction action)
		{
			if (action is SP_COMPLETE_PUZZLE)
			{
				// Only the first completion while playing closes the game; repeats, and
				// completions before StartGame, are ignored.
				if (GameState == MiniGameState.Playing)
				{
					GameState = MiniGameState.Closed;
					OnGameEnded?.Invoke();
					EmitChanges (new SlidePuzzleGameEnded());
				}
			}else if (action is SP_SLIDE_PIECE)
			{
				if (GameState == MiniGameState.Playing)
				{
					EmitChanges (new SlidePuzzlePieceSwitched());
				}
			}
		}

		public void StartGame()
		{		
			// Calling StartGame before LoadAssets, or a second time, logs an error and changes
			// nothing.
			if (GameState != MiniGameState.Ready)
			{
				Debug.LogError("Tried to start game without initializing it");
				return;
			}
			
			GameState = MiniGameState.Playing;
			OnGameStarted?.Invoke();
			EmitChanges (new SlidePuzzleGameStarted());			
		}
		#endregion
	}
}

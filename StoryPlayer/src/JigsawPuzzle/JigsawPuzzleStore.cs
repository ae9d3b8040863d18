/*
 * Holds the state of one jigsaw round and turns piece results into score and game events.
 * LoadAssets copies and clamps the settings, moves to Ready and emits JigsawPuzzleAssetsLoaded so
 * the board builds itself; StartGame then moves to Playing. Match and wrong-piece actions from the
 * dispatcher count only while Playing. The match that brings the score to rows times columns
 * closes the game and emits JigsawPuzzleGameEnded.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.Events;

using StoryPlayer;

namespace StoryPlayer.JigsawPuzzle
{
	public class JigsawPuzzleStore : FluxBaseMonoBehaviourStore<JigsawPuzzleStore>
	{
        public UnityEvent OnGameStarted;

        public UnityEvent OnGameEnded;

        public UnityEvent OnGameLost;


        public UnityEvent OnPiecePlacedSuccess;

        public UnityEvent OnPiecePlacedFailed;


        public Canvas GameCanvas;

        public AudioSource GameAudioSource;


        public override int FluxStoreID { get { return 5; } }

        public override IFluxDispatcher Dispatcher { get { return FluxDispatcher<SPDispatcher>.Instance; } }

        public int PuzzleColumns { get; private set; }

        public int PuzzleRows { get; private set; }


        public MinigameDifficulty Difficulty { get; private set; }

        public MiniGameState GameState { get; private set; }


        public Sprite PuzzleImage { get; private set; }

        public float BackgroundTransparency { get; private set; }


        public AudioClip PickPieceSound { get; private set; }


        public AudioClip MatchPieceSound { get; private set; }


        public AudioClip MoveBackPieceSound { get; private set; }


        public AudioClip CompletePuzzleSound { get; private set; }


        public AudioClip ScramblePuzzleSound { get; private set; }


        public int PuzzleScore { get; private set; }


        public int PuzzleTotalScore { get; private set; }


        public bool ShowOnBoarding { get; private set; }


        #region FluxStore Implementation

        protected override void Initialize()
        {
            GameState = MiniGameState.None;

            GameCanvas.worldCamera = Camera.main;
        }

        /// <summary>
        /// Sets parameters received and stores game assets (images and audio)
        /// </summary>
        /// <param name="gParams"></param>
        public void LoadAssets(JigsawPuzzleGameParams gParams)
        {
            // The state is Initializing while settings are copied and Ready once all are set.
            GameState = MiniGameState.Initializing;


            // clamp to avoid too much pieces
            gParams.PuzzleColumns = Mathf.Clamp(gParams.PuzzleColumns, 2, 8);
            // The clamped values are also written back into gParams, so the caller's object
            // changes too.
            gParams.PuzzleRows = Mathf.Clamp(gParams.PuzzleRows, 2, 8);

            PuzzleColumns = gParams.PuzzleColumns;
            PuzzleRows = gParams.PuzzleRows;


            PuzzleScore = 0;
            // One point per piece. For example, 3 rows by 4 columns needs 12 matches.
            PuzzleTotalScore = PuzzleRows * PuzzleColumns;


          
            PuzzleImage = gParams.PuzzleImage;

            BackgroundTransparency = gParams.BackgroundTransparency;


            Difficulty = gParams.Difficulty;


            PickPieceSound = gParams.PickPieceSound;

            MatchPieceSound = gParams.MatchPieceSound;

            MoveBackPieceSound = gParams.MoveBackPieceSound;

            CompletePuzzleSound = gParams.CompletePuzzleSound;

            ScramblePuzzleSound = gParams.ScramblePuzzleSound;


            ShowOnBoarding = gParams.ShowOnBoarding;


            GameState = MiniGameState.Ready;


            // Observers such as the board renderer build and scramble the pieces on this event,
            // without waiting for StartGame.
            EmitChanges(new JigsawPuzzleAssetsLoaded());
        }

        public override void OnDispatch(IFluxAction action)
        {
            if (action as JP_MATCH_PIECE != null)
            {
                // Matches reported before StartGame or after the game has closed leave the score
                // unchanged.
                if (GameState == MiniGameState.Playing)
                {
                    PuzzleScore += 1;

                    if (OnPiecePlacedSuccess != null)
                    {
                        OnPiecePlacedSuccess.Invoke();
                    }

                    // Emitted for every counted match, including the last one, before the end
                    // check.
                    EmitChanges(new JigsawPuzzlePiecePlaced());

                    if (PuzzleScore >= PuzzleTotalScore)
                    {

                        // Once the state is Closed, further matches no longer count.
                        GameState = MiniGameState.Closed;

                        if (OnGameEnded != null)
                        {
                            OnGameEnded.Invoke();
                        }

                        EmitChanges(new JigsawPuzzleGameEnded());
                    }
                    
                }
            }
            else if (action as JP_WRONG_PIECE != null)
            {
                if (GameState == MiniGameState.Playing)
                {
                    if (OnPiecePlacedFailed != null)
                    {
                        OnPiecePlacedFailed.Invoke();
                    }
                }
            }
        }

        public void StartGame()
        {
            // LoadAssets must have run, and the game must not have started yet.
            if (GameState != MiniGameState.Ready)
            {
                Debug.LogError("Tried to start game without initializing it");
                return;
            }

            GameState = MiniGameState.Playing;


            if (OnGameStarted != null)
            {
                OnGameStarted.Invoke();
            }

            EmitChanges(new JigsawPuzzleGameStarted());
   
        }

        #endregion

    }
}

/*
 * Flux store holding the state of an Arkanoid round. It computes the world-space screen rectangle,
 * receives assets through LoadAssets, and moves GameState from None through Initializing and Ready
 * to Playing and Closed. Actions for lost balls, destroyed blocks and cleared tables update Lives,
 * CurrentScore and GameState. Each change is broadcast as an IFluxEvent refresh that the bar and
 * table renderers tell apart by type.
 */
using UnityEngine;
using Flux;
using PeldaNor.StoryPlayer;
using UnityEngine.Events;
using PeldaNor;

namespace PeldaNor
{
    /// <summary>
    /// Store responsible for maintaining all state and assets from the game: blocks, bar and bouncing ball.
    /// </summary>
    public class ArkanoidStore : FluxBaseMonoBehaviourStore<ArkanoidStore>
    {
        public MinigameDifficulty Difficulty { get; private set; }

        public MiniGameState GameState { get; private set; }

        public Rect ScreenRect { get; private set; }

        public StoryElement ScoreTextElement { get; private set; }
        public StoryElementTransform ScoreTransform { get; private set; }


        public AudioClip GoodPopClip { get; private set; }

        public AudioClip BadPopClip { get; private set; }

        public AudioClip VictoryClip { get; private set; }

        public Sprite BlockSprite { get; private set; }

        public Sprite BarSprite { get; private set; }

        public Sprite BallSprite { get; private set; }

        public Canvas GameCanvas;

        public int CurrentScore { get; private set; }

        public UnityEvent OnGameStarted;

        public UnityEvent OnGameEnded;

        public UnityEvent OnBallLost;

        public UnityEvent OnBlockDestroyed;

        public int Lives { get; private set; }

        public override StoreType StoreType
        {
            get { return StoreType.MINIGAME_STORE; }
        }

        protected override void Initialize()
        {
            GameState = MiniGameState.None;

            Vector3 sPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
            Vector3 zero = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
            // The rect starts at the top-left: y is the top edge and height is negative, so yMax
            // works out to the bottom edge, while xMin and xMax are the left and right edges, all
            // in world units.
            ScreenRect = new Rect(zero.x, sPos.y, sPos.x - zero.x, zero.y - sPos.y);
            GameCanvas.worldCamera = Camera.main;
        }

        public void LoadAssets(ArkanoidGameParams gParams)
        {
            // Initializing and Ready are both set within this one call, so observers see Ready by
            // the time ArkanoidAssetsLoaded arrives.
            GameState = MiniGameState.Initializing;

            ScoreTextElement = gParams.ScoreTextElement;
            ScoreTransform = gParams.ScoreTransform;

            Difficulty = gParams.Difficulty;

            BlockSprite = gParams.BlockSprite;
            BarSprite = gParams.BarSprite;
            BallSprite = gParams.BallSprite;

            //AudioClips
            VictoryClip = gParams.VictoryClip;

            Lives = 0;

            GameState = MiniGameState.Ready;

            EmitRefresh(new ArkanoidAssetsLoaded());
        }


        public override void OnDispatch(FluxAction action)
        {
            switch (action.ActionType)
            {
                case FluxActionType.AK_LOST_BALL:
                    {
                        // Actions are ignored unless Playing, so nothing changes before StartGame
                        // or after the round is Closed.
                        if (GameState == MiniGameState.Playing)
                        {
                            // Trace: Lives is 0 after LoadAssets, so a lost ball gives -1 and
                            // takes the last branch, which requests a new ball and leaves Lives at
                            // 0; the branch that ends the game needs Lives to be 1 beforehand.
                            int lives = Lives - 1;

                            if (lives > 0)
                            {
                                Lives = lives;

                                // Lives remain, so the bar renderer is asked to bring the ball
                                // back.
                                EmitRefresh(new ArkanoidAddNewBall());
                            }
                            else if (lives == 0)
                            {
                                Lives = lives;

                                GameState = MiniGameState.Closed;

                                EmitRefresh(new ArkanoidGameEnded());
                            }
                            else
                            {
                                EmitRefresh(new ArkanoidAddNewBall());
                            }
                        }
                    }
                    break;

                case FluxActionType.AK_BLOCK_DESTROYED:
                    {
                        if (GameState == MiniGameState.Playing)
                        {
                            // Each destroyed block is worth 100 points; e.g. clearing a 6 by 11
                            // table yields 6600.
                            CurrentScore += 100;

                            EmitRefresh(new ArkanoidScoreChanged());
                        }
                    }
                    break;

                case FluxActionType.AK_BLOCKS_CLEARED:
                    {
                        if (GameState == MiniGameState.Playing)
                        {
                            // The table renderer dispatches this action when its block count
                            // reaches zero.
                            GameState = MiniGameState.Closed;

                            EmitRefresh(new ArkanoidGameEnded());
                        }
                    }
                    break;
            }
        }

        public void StartGame()
        {
            // Any state other than Ready is rejected, which blocks starting before LoadAssets and
            // starting twice.
            if (GameState != MiniGameState.Ready)
            {
                Debug.LogError("Tryed to start game without initialzing it");
                return;
            }

            GameState = MiniGameState.Playing;

            // UnityEvent listeners run before observers get the ArkanoidGameStarted refresh.
            if(OnGameStarted != null)
            {
                OnGameStarted.Invoke();
            }
            
            EmitRefresh(new ArkanoidGameStarted());
        }
    }

    /// <summary>
    /// Plain carrier for everything the caller supplies; LoadAssets copies the fields it uses into
    /// the store's properties.
    /// </summary>
    public class ArkanoidGameParams
    {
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
    }

    /// <summary>
    /// Payload-free event marker; observers react to its type alone, as with the four classes
    /// below.
    /// </summary>
    public class ArkanoidScoreChanged : IFluxEvent
    {
        public ArkanoidScoreChanged()
        {
        }
    }

    public class ArkanoidGameStarted : IFluxEvent
    {
        public ArkanoidGameStarted()
        {

        }
    }

    public class ArkanoidGameEnded : IFluxEvent
    {
        public ArkanoidGameEnded()
        {

        }
    }

    public class ArkanoidAddNewBall : IFluxEvent
    {
        public ArkanoidAddNewBall()
        {

        }
    }

    public class ArkanoidAssetsLoaded : IFluxEvent
    {
        public ArkanoidAssetsLoaded()
        {

        }
    }
}

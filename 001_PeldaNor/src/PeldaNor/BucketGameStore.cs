/*
 * Flux store holding the bucket game's configuration and state. LoadAssets copies a
 * BucketGameParams into read-only properties, hands the paddle animation straight to Paddle and
 * emits MGAssetsLoaded. StartGame switches to Playing. OnDispatch then scores catch actions, fires
 * the public UnityEvents and emits a refresh after each scored catch. Renderers read ScreenRect,
 * GameState and the assets from the shared Instance, and spawning reads the image lists as soon as
 * the state is Playing, so assets should be loaded first.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Flux;
using PeldaNor.StoryPlayer;

namespace PeldaNor
{
    public class BucketGameStore : FluxBaseMonoBehaviourStore<BucketGameStore>
    {
        public UnityEvent OnGameStarted;
        public UnityEvent OnGameEnded;
        public MyBoolEvent OnItemCatch;
        public MyBoolEvent OnItemLost;
        public AudioClipSetting GoodPopClip { get; private set; }
        public AudioClipSetting BadPopClip { get; private set; }
        public AudioClipSetting VictoryClip { get; private set; }
        public List<Sprite> GoodImages { get; private set; }
        public List<Sprite> BadImages { get; private set; }
        public AnimatedSprite PaddleAnimatedSprite { get; private set; }
        public MinigameDifficulty Difficulty { get; private set; }
        public MiniGameState GameState { get; private set; }
        public Rect ScreenRect { get; private set; }
        public BucketGamePaddleRenderer Paddle;
        public Canvas GameCanvas;
        /// <summary>
        /// Score at which a catch ends the game; only LoadAssets sets it.
        /// </summary>
        int _TargetScore;
        public StoryElement ScoreTextElement { get; private set; }
        public StoryElementTransform ScoreTransform { get; private set; }
        public int CurrentScore { get; private set; }

        public override StoreType StoreType
        {
            get { return StoreType.MINIGAME_STORE; }
        }

        protected override void Initialize()
        {
            GameState = MiniGameState.Initializing;
            // upperLeft holds the world point of screen corner (width, height), the top right, and
            // lowerRight holds that of (0, 0), the bottom left.
            var upperLeft = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0.0f));
            var lowerRight = Camera.main.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, 0.0f));
            // The rect's x is the left edge and y the top edge. Height is bottom minus top, so it
            // is negative for a y-up camera, and y + height gives the bottom. Example: world y
            // from −5 to 5 gives y = 5 and height = −10.
            ScreenRect = new Rect(lowerRight.x, upperLeft.y, upperLeft.x - lowerRight.x, lowerRight.y - upperLeft.y);

            GameCanvas.worldCamera = Camera.main;
        }

        public void LoadAssets(BucketGameParams gParams)
        {
            Paddle.AnimSprite = gParams.AnimatedSprite;
            ScoreTextElement = gParams.ScoreTextElement;
            ScoreTransform = gParams.ScoreTransform;
            _TargetScore = gParams.TargetScore;
            Difficulty = gParams.Difficulty;
            GoodImages = gParams.GoodImages;
            BadImages = gParams.BadImages;
            GoodPopClip = gParams.GoodPopClip;
            BadPopClip = gParams.BadPopClip;
            VictoryClip = gParams.VictoryClip;
            // The score renderer builds its text display on this event; the memory board does the
            // same with its own store.
            EmitRefresh(new MGAssetsLoaded());
        }

        public override void OnDispatch(FluxAction action)
        {
            switch (action.ActionType)
            {
                case FluxActionType.BUCKET_COUGHT_ITEM:
                    if (GameState == MiniGameState.Playing)
                    {
                        // The payload is the caught item's bad flag, boxed as a bool.
                        var wasBad = (bool)action.Payload;
                        if (wasBad)
                        {
                            CurrentScore -= 100;
                        }
                        else
                        {
                            CurrentScore += 100;
                        }

                        // The score floors at 0. A bad catch at 0 stays at 0, and a bad catch at
                        // 100 drops to 0.
                        if (CurrentScore < 0)
                        {
                            CurrentScore = 0;
                        }
                        if (OnItemCatch != null)
                        {
                            OnItemCatch.Invoke(wasBad);
                        }
                        // Reaching or passing the target ends the game. Example: with target 500
                        // and no bad catches, the fifth good catch ends it. OnGameEnded listeners
                        // run while GameState is still Playing, before observers receive
                        // MGGameEnded.
                        if (CurrentScore >= _TargetScore)
                        {
                            if (OnGameEnded != null)
                            {
                                OnGameEnded.Invoke();
                            }
                            // Closed turns later catch and lost actions into no-ops and stops the
                            // spawner's Update.
                            GameState = MiniGameState.Closed;
                            EmitRefresh(new MGGameEnded());
                        }
                        else
                        {
                            EmitRefresh(new MGScoreChanged());
                        }
                    }
                    break;
                // A lost item only notifies OnItemLost; the score is unchanged.
                case FluxActionType.BUCKET_LOST_ITEM:
                    if (GameState == MiniGameState.Playing)
                    {
                        var wasBad = (bool)action.Payload;
                        if (OnItemLost != null)
                        {
                            OnItemLost.Invoke(wasBad);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// CurrentScore is not reset here or in LoadAssets; this only enables scoring and spawning.
        /// </summary>
        public void StartGame()
        {
            GameState = MiniGameState.Playing;
            if (OnGameStarted != null)
            {
                OnGameStarted.Invoke();
            }
        }
    }
} // namespace

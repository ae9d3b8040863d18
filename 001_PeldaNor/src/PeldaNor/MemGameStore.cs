/*
 * Flux store for the memory game. LoadAssets copies the parameters, sets the pair count from the
 * card images and emits MGAssetsLoaded so the board can build itself. StartGame switches to
 * Playing. While Playing, OnDispatch counts unlock actions; when every pair is unlocked it fires
 * OnGameEnded, closes the game and emits MGGameEnded, and otherwise it emits MGScoreChanged.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Flux;
using PeldaNor.StoryPlayer;

namespace PeldaNor
{
    public class MemGameStore : FluxBaseMonoBehaviourStore<MemGameStore>
    {
        public UnityEvent OnGameStarted;
        public UnityEvent OnGameEnded;
        public MyBoolEvent OnItemCatch;
        public MyBoolEvent OnItemLost;
        public AudioClipSetting MatchClip { get; private set; }
        public AudioClipSetting WrongClip { get; private set; }
        public AudioClipSetting VictoryClip { get; private set; }
        public AudioClipSetting TurnClip { get; private set; }
        public List<Sprite> CardImages { get; private set; }
        public Sprite BackImage { get; private set; }
        public AnimatedSprite PaddleAnimatedSprite { get; private set; }
        public MiniGameState GameState { get; private set; }
        public int CurrentScore { get; private set; }
        public Canvas GameCanvas;
        AudioClipSetting _BackgrounSound;
        /// <summary>
        /// Pairs matched so far in the current game; LoadAssets resets it.
        /// </summary>
        int _UnlockedCards;
        public int NumCards{get;private set;}

        public override StoreType StoreType
        {
            get { return StoreType.MINIGAME_STORE; }
        }

        /// <summary>
        /// Only sets the starting state and the canvas camera. Assets arrive later through
        /// LoadAssets.
        /// </summary>
        protected override void Initialize()
        {
            GameState = MiniGameState.Initializing;
            GameCanvas.worldCamera = Camera.main;
        }

        public void LoadAssets(MemGameParams gParams)
        {
            // One pair per image: 6 images mean 12 cards and 6 unlocks to win.
            NumCards = gParams.CardImages.Count;
            _UnlockedCards = 0;
            MatchClip = gParams.MatchClip;
            VictoryClip = gParams.VictoryClip;
            WrongClip = gParams.WrongClip;
            TurnClip = gParams.TurnClip;
            CardImages = gParams.CardImages;
            BackImage = gParams.BackImage;
            EmitRefresh(new MGAssetsLoaded());
        }

        public override void OnDispatch(FluxAction action)
        {
             switch(action.ActionType)
            {
                case(FluxActionType.MEM_UNLOCKED_CARD):
                     if(GameState == MiniGameState.Playing)
                    {
                        _UnlockedCards++;
                        // Example with NumCards 6: unlocks one through five emit MGScoreChanged,
                        // and the sixth ends the game.
                        if(_UnlockedCards==NumCards)
                        {
                            if (OnGameEnded != null)
                            {
                                OnGameEnded.Invoke();
                            }
                            // Once Closed, further unlock actions are ignored.
                            GameState = MiniGameState.Closed;
                            EmitRefresh(new MGGameEnded());
                        }
                        else
                        {
                            EmitRefresh(new MGScoreChanged());
                        }
                    }
                    break;
            }
        }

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

/*
 * Sets up and launches an Arkanoid minigame from values configured on this component. StartGame
 * instantiates the game prefab, copies the component's sprites, clips and sizes into an
 * ArkanoidGameParams object, and initializes the game with it. It then subscribes logging handlers
 * to the game's Store events. A coroutine starts play two seconds later and then deactivates this
 * tester object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace StoryPlayer.Arkanoid
{
    public class ArkanoidTester : MonoBehaviour
    {
        /// <summary>
        /// A new copy of this prefab is instantiated on every StartGame call, so each call builds a
        /// separate game.
        /// </summary>
        public ArkanoidGameAsset GamePrefab;

        public List<ArkanoidBlockInfo> BlockSpriteList;
        /// <summary>
        /// PaddleImages and Delay are not passed on directly; StartGame combines them into the
        /// paddle's AnimatedSprite.
        /// </summary>
        public List<Sprite> PaddleImages;
        public float Delay;
        public AnimatedSprite BallSprite;
        public Sprite BlockFrontLayer;
        public Sprite LifeOn;
        public Sprite LifeOff;
        public AudioClip BallColisionClip;
        public AudioClip BlockDestroyedClip;
        public AudioClip LostBallClip;
        public AudioClip VictoryClip;
        public AudioClip DefeatClip;
        public AudioClip BallHitWallClip;
        public AudioClip BallHitPaddleClip;
        public AudioClip BallLaunchedClip;
        public MinigameDifficulty Difficulty;
        public int Lives;
        public int ItemScore;

        public float PaddleVerticalOffset = 0.0f;
        public Vector2 PaddleColliderSize = new Vector2(1,1);
        public Vector2 PaddleSize = new Vector2(2, 0.5f);
        /// <summary>
        /// BarHeight and BarSprite are passed to the game as TopBarHeight and TopBarSprite.
        /// </summary>
        public float BarHeight;
        public Sprite BarSprite;
        public Vector2 BarColliderSize = new Vector2(1, 1);
        public Vector2 PaddleColliderOffset;
        public Vector2 BlockSize = new Vector2(1, 1);
        public float BallRadius = 0.35f;
        public float BallRotationSpeed;
        public ParticleSystem PaddleTrailParticleSystem;
        public ParticleSystem BallTrailParticleSystem;
        public ParticleSystem BallBlockHitParticleSystem;
        public ParticleSystem BallOtherHitParticleSystem;
        public bool VerticalMovementEnabled;
        public RuntimeAnimatorController PaddleAnimatorController;
        public string PadleHitTrigger;

        void Start()
        {
            // Logs the configured block, paddle and ball sizes once when the component starts,
            // through the error log channel.
            Debug.LogError("Tester started" + " -BlockSize: " + BlockSize + " Bar: " + PaddleSize + " Ball: " + BallRadius);

        }

        public void StartGame()
        {
            ArkanoidGameAsset ga = Instantiate(GamePrefab);

            // Builds the paddle's animation from the image list, with Delay as its timing value.
            AnimatedSprite paddleSprite = new AnimatedSprite();
            paddleSprite.SpriteList = PaddleImages;
            paddleSprite.Delay = Delay;

            var gameParams = new ArkanoidGameParams()
            {
                BlockList = BlockSpriteList,
                PaddleSprite = paddleSprite,
                BallSprite = BallSprite,
                BlockDestroyedClip = BlockDestroyedClip,
                LostBallClip = LostBallClip,
                VictoryClip = VictoryClip,
                DefeatClip = DefeatClip,
                LifeOn = LifeOn,
                LifeOff = LifeOff,
                Difficulty = Difficulty,
                PaddleColliderSize = PaddleColliderSize,
                PaddleColliderOffset = PaddleColliderOffset,
                PaddleVerticalOffset = PaddleVerticalOffset,
                Lives = Lives,
                ItemScore = ItemScore,
                PaddleSize = PaddleSize,
                BallRadius = BallRadius,
                BlockSize = BlockSize,
                PaddleAnimatorController = PaddleAnimatorController,
                PadleHitTrigger = PadleHitTrigger,
                VerticalMovementEnabled = VerticalMovementEnabled,

                TopBarHeight = BarHeight,
                TopBarSprite = BarSprite,
                BallHitWallClip = BallHitWallClip,
                BallHitPaddleClip = BallHitPaddleClip,
                BallLaunchedClip = BallLaunchedClip,

                ScoreAttributes = new GameTextAttributes()
                {
                    FontSize = 30,
                    TextColor = Color.white,
                    DefaultText = "Score: "
                }
            };

            // The game is initialized with the full parameter set before anything reads ga.Store
            // or starts play.
            ga.InitializeGame(gameParams);
            // Listeners are attached before the delayed start, so events raised once play begins
            // reach these handlers.
            ga.Store.OnGameStarted.AddListener(GameStartedEvent);
            // Winning and losing both go to the same GameEndedEvent handler, through parameterless
            // lambdas.
            ga.Store.OnGameWon.AddListener(() => GameEndedEvent());
            ga.Store.OnGameLost.AddListener(() => GameEndedEvent());
            ga.Store.OnBallLost.AddListener(OnLostBallEvent);
            ga.Store.OnBlockDestroyed.AddListener(OnBlockDestroyedEvent);
            // Play does not begin here; DelayedStart begins it after a pause.
            StartCoroutine(DelayedStart(ga));
        }

        /// <summary>
        /// Waits two seconds, starts the game, then hides this tester. Deactivation comes last
        /// because a coroutine stops when its GameObject is deactivated.
        /// </summary>
        IEnumerator DelayedStart(ArkanoidGameAsset game)
        {
            yield return new WaitForSeconds(2.0f);
            game.StartGame();
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// These handlers only write to the error log; they do not change the game's state.
        /// </summary>
        public void GameStartedEvent()
        {
            Debug.LogError("[EVENT] Game Started");
        }

        public void GameEndedEvent()
        {
            Debug.LogError("[EVENT] Game Ended");
        }

        public void OnLostBallEvent()
        {
            Debug.LogError("[EVENT] OnLostBalltEvent ");
        }

        public void OnBlockDestroyedEvent()
        {
            Debug.LogError("[EVENT] OnBlockDestroyedEvent ");
        }
    }
}

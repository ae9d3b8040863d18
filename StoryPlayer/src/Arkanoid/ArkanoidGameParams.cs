/*
 * Holds the settings that configure one Arkanoid round, and declares the Flux events that
 * ArkanoidStore emits to its observers. A caller fills an ArkanoidGameParams, often starting from
 * GetDefault, and passes it to ArkanoidStore.LoadAssets. That method copies the fields into the
 * store's read-only properties, and the table renderer then reads them from the store.
 */
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;

namespace StoryPlayer.Arkanoid
{
    public class ArkanoidGameParams : IGameParams
    {
        public List<ArkanoidBlockInfo> BlockList;
        public AnimatedSprite PaddleSprite;
        public AnimatedSprite BallSprite;
        public Sprite PowerUpSprite;
        public AnimatedSprite BackPowerUpSprite;

        public AudioClip BlockHitClip;
        public AudioClip BlockDestroyedClip;
        public AudioClip LostBallClip;
        public AudioClip VictoryClip;
        public AudioClip DefeatClip;
        public AudioClip BallHitWallClip;
        public AudioClip BallHitPaddleClip;
        public AudioClip BallLaunchedClip;
        public AudioClip PowerUpPickupClip;
        public AudioClip ProjectileLauchClip;
        public AudioClip ProjectileImpactClip;

        public Vector2 PaddleSize;
        public Vector2 PaddleColliderSize;
        public Vector2 PaddleColliderOffset;
        public Vector2 BlockSize;
        public Vector2 ProjectileSize;
        public Vector2 PowerUpSize;
        public Vector2 PowerUpBackSize;
        public float BallRadius;
        public float PaddleVerticalOffset;
        public float BallDirectionModifier;

        public Gradient BallTrailGradient;
        public Sprite LifeOn;
        public Sprite LifeOff;
        public float TopBarHeight;
        public Sprite TopBarSprite;
        public RuntimeAnimatorController PaddleAnimatorController;
        public string PadleHitTrigger;
        public GameTextAttributes ScoreAttributes;

        public MinigameDifficulty Difficulty;
        /// <summary>
        /// Starting lives. The store caps values above 5 at 5, and it treats -1 as infinite lives,
        /// so a lost ball never ends the game.
        /// </summary>
        public int Lives;
        public int ItemScore;
        public int NumProjectilesPerShot;
        /// <summary>
        /// Indestructible blocks are placed only while fewer than this many exist and only if
        /// BlockList holds one; 0 keeps them out of the grid.
        /// </summary>
        public int MaxNumberIndestructibleBlocks;
        /// <summary>
        /// While fewer cells than this are empty, each new cell has a one-in-five chance of being
        /// left empty; 0 turns gaps off.
        /// </summary>
        public int MaxNumberEmptyBlocks;
        /// <summary>
        /// Seconds between power-up drops. The first drop comes after half of this, so the default
        /// of 10 gives 5 seconds, then every 10.
        /// </summary>
        public float TimeBetweenPowerUpDrops;
        public bool VerticalMovementEnabled;
        public bool ShouldBlocksFlash;
        public bool ShowOnBoarding;

        /// <summary>
        /// Sets numeric defaults only: BlockList and every sprite, clip and animator stay null, and
        /// the table renderer reads BlockList[0], so blocks must be supplied before loading.
        /// </summary>
        public static ArkanoidGameParams GetDefault()
        {
            var called = new ArkanoidGameParams()
            {
                PaddleVerticalOffset = 0f,
                VerticalMovementEnabled = false,
                Difficulty = MinigameDifficulty.Easy,
                ItemScore = 1,
                Lives = 3,
                NumProjectilesPerShot = 6,
                MaxNumberIndestructibleBlocks = 0,
                MaxNumberEmptyBlocks = 0,
                TimeBetweenPowerUpDrops = 10,
                PaddleSize = new Vector2(2, 0.5f),
                BlockSize = new Vector2(1, 1f),
                ProjectileSize = new Vector2(1, 1f),
                PowerUpSize = new Vector2(1, 1f),
                PowerUpBackSize = new Vector2(1, 1f),
                BallRadius = 0.35f,
                PaddleColliderSize = new Vector2(1, 1),
                ScoreAttributes = new GameTextAttributes()
                {
                    FontSize = 30,
                    TextColor = Color.black,
                    DefaultText = "Score: "
                },
                BallTrailGradient = new Gradient(),
                ShowOnBoarding = false,
                BallDirectionModifier = 2
            };

            return called;
        }
    }

    public class ArkanoidScoreChanged : IFluxEvent { }
    public class ArkanoidGameStarted : IFluxEvent { }
    public class ArkanoidGameEnded : IFluxEvent {
        public bool Victory;
    }
    /// <summary>
    /// Emitted after a loss that leaves lives; the table renderer also pushes its power-up timer
    /// back by 3 seconds.
    /// </summary>
    public class ArkanoidAddNewBall : IFluxEvent { }
    public class ArkanoidPickedPower : IFluxEvent {
        public PowerUpType Type;
    }
    /// <summary>
    /// The store emits this after each lost ball without setting Positive.
    /// </summary>
    public class ArkanoidLifeChanged : IFluxEvent {
        public bool Positive;
    }
    public class ArkanoidAssetsLoaded : IFluxEvent { }
    public class ArkanoidPaddleDrag : IFluxEvent { }
}

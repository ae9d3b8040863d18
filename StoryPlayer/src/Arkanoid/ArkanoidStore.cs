/*
 * Keeps the state of an Arkanoid round (phase, lives, score and the loaded settings) and turns
 * gameplay actions into events for observers. The expected order is Initialize, which sets up
 * audio and the screen rectangle, then LoadAssets, which moves the phase through Initializing to
 * Ready and emits ArkanoidAssetsLoaded, then StartGame, which moves it to Playing. OnDispatch
 * ignores most actions unless the phase is Playing. Both endings set Closed, so later actions are
 * dropped. Sounds from any observer go through one shared AudioSource via PlayOneShot.
 */
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace StoryPlayer.Arkanoid
{
    public class ArkanoidStore : FluxBaseMonoBehaviourStore<ArkanoidStore>
    {
        #region EVENTS
        public UnityEvent OnGameStarted;
        public UnityEvent OnGameWon;
        public UnityEvent OnGameLost;
        /// <summary>
        /// Fires for every lost ball during play, including the one that ends the game, and before
        /// OnGameLost.
        /// </summary>
        public UnityEvent OnBallLost;
        public UnityEvent OnBlockDestroyed;
        #endregion

        #region INSPECTOR_VARIABLES
        public Canvas GameCanvas;
        public Canvas BarMoverCanvas;
        public Image TopBarImg;
        #endregion

        #region PRIVATE_VARIABLES
        private AudioSource m_AudioSource;
        #endregion

        #region FLUX_OVERRIDES
        public override int FluxStoreID
        {
            get { return 3; }
        }

        public override IFluxDispatcher Dispatcher
        {
            get { return SPDispatcher.Instance; }
        }
        #endregion

        #region PROPERTIES
        public AudioClip BlockHitClip { get; private set; }
        public AudioClip BlockDestroyedClip { get; private set; }
        public AudioClip LostBallClip { get; private set; }
        public AudioClip VictoryClip { get; private set; }
        public AudioClip DefeatClip { get; private set; }
        public AudioClip BallHitWallClip { get; private set; }
        public AudioClip BallHitPaddleClip { get; private set; }
        public AudioClip BallLaunchedClip { get; private set; }
        public AudioClip PowerUpPickupClip { get; private set; }
        public AudioClip ProjectileImpactClip { get; private set; }
        public AudioClip ProjectileLauchClip { get; private set; }

        public List<ArkanoidBlockInfo> BlockList { get; private set; }
        public AnimatedSprite PaddleSprite { get; private set; }
        public Sprite PowerUpSprite { get; private set; }
        public AnimatedSprite BallSprite { get; private set; }
        public AnimatedSprite BackPowerUpSprite { get; private set; }
        public Sprite LifeOn { get; private set; }
        public Sprite LifeOff { get; private set; }

        public MinigameDifficulty Difficulty { get; private set; }
        /// <summary>
        /// Moves None, Initializing, Ready, Playing, Closed; StartGame and OnDispatch check it to
        /// decide what they accept.
        /// </summary>
        public MiniGameState GameState { get; private set; }
        /// <summary>
        /// World-space screen bounds with y at the top edge and a negative height, so y + height is
        /// the bottom edge and xMax is the right edge.
        /// </summary>
        public Rect ScreenRect{ get; private set; }
        public float BallRadius { get; private set; }

        public Vector2 BlockSize { get; private set; }
        public Vector2 PaddleSize { get; private set; }
        public Vector2 ProjectileSize { get; private set; }
        public Vector2 PowerUpSize { get; private set; }
        public Vector2 PowerUpBackSize { get; private set; }
        public float PaddleVerticalOffset { get; private set; }
        public float BallDirectionModifier { get; private set; }


        public Vector2 PaddleColliderSize { get; private set; }
        public Vector2 PaddleColliderOffset { get; private set; }
        public Gradient BallTrailGradient { get; private set; }

        public GameTextAttributes ScoreAttributes { get; private set; }
        public int CurrentScore { get; private set; }
        public int CurrentLives { get; private set; }
        public int MaxLives { get; private set; }
        public int ItemScore { get; private set; }
        public int NumProjectilesPerShot { get; private set; }
        public int MaxNumberIndestructibleBlocks { get; private set; }
        public int MaxNumberEmptyBlocks { get; private set; }
        public float TimeBetweenPowerUpDrops { get; private set; }
        public float TopBarHeight { get; private set; }
        public Sprite TopBarSprite { get; private set; }
        public RuntimeAnimatorController PaddleAnimatorController { get; private set; }
        public string PadleHitTrigger { get; private set; }
        /// <summary>
        /// Number of destructible blocks, as reported by the table renderer through
        /// AK_GENERATED_BLOCKS.
        /// </summary>
        public int GeneratedBlocks { get; private set; }
        public bool VerticalMovementEnabled { get; private set; }
        public bool ShouldBlocksFlash { get; private set; }

        public bool ShowOnBoarding { get; private set; }
        #endregion

        protected override void Initialize()
        {
            GameState = MiniGameState.None;

            // Reuses an AudioSource already on this object; only a newly added one gets
            // playOnAwake and loop switched off here.
            m_AudioSource = GetComponent<AudioSource>();
            if(m_AudioSource == null)
            {
                m_AudioSource = gameObject.AddComponent<AudioSource>();
                m_AudioSource.playOnAwake = false;
                m_AudioSource.loop = false;
            }
                

            // Example: a camera showing x from -5 to 5 and y from -8 to 8 gives lowerLeft (-5,-8)
            // and upperRight (5,8), so the rect has x -5, y 8, width 10 and height -16.
            Vector3 upperRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
            Vector3 lowerLeft = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
            ScreenRect = new Rect(lowerLeft.x, upperRight.y, upperRight.x - lowerLeft.x, lowerLeft.y - upperRight.y);

            GameCanvas.worldCamera = Camera.main;
            BarMoverCanvas.worldCamera = Camera.main;
        }

        /// <summary>
        /// The phase is Initializing during the copy and Ready afterwards, which StartGame
        /// requires.
        /// </summary>
        public void LoadAssets(ArkanoidGameParams gParams)
        {
            GameState = MiniGameState.Initializing;

            BlockList = gParams.BlockList;
            PowerUpSprite = gParams.PowerUpSprite;
            BackPowerUpSprite = gParams.BackPowerUpSprite;
            PaddleSprite = gParams.PaddleSprite;
            BallSprite = gParams.BallSprite;
            BallHitWallClip = gParams.BallHitWallClip;
            BallHitPaddleClip = gParams.BallHitPaddleClip;
            BlockHitClip = gParams.BlockHitClip;
            BlockDestroyedClip = gParams.BlockDestroyedClip;
            PowerUpPickupClip = gParams.PowerUpPickupClip;
            ProjectileImpactClip = gParams.ProjectileImpactClip;
            ProjectileLauchClip = gParams.ProjectileLauchClip;
            LostBallClip = gParams.LostBallClip;
            BallLaunchedClip = gParams.BallLaunchedClip;
            VictoryClip = gParams.VictoryClip;
            DefeatClip = gParams.DefeatClip;
            TopBarHeight = gParams.TopBarHeight;
            TopBarSprite = gParams.TopBarSprite;
            PaddleVerticalOffset = gParams.PaddleVerticalOffset;
            PaddleColliderSize = gParams.PaddleColliderSize;
            PaddleColliderOffset = gParams.PaddleColliderOffset;
            Difficulty = gParams.Difficulty;
            VerticalMovementEnabled = gParams.VerticalMovementEnabled;
            BallDirectionModifier = gParams.BallDirectionModifier;

            // Lives 7 gives 5, and Lives 3 gives 3; -1 passes through unchanged and marks infinite
            // lives for OnDispatch.
            MaxLives = gParams.Lives;
            if (MaxLives > 5) MaxLives = 5;
            CurrentLives = MaxLives;

            PaddleSize = gParams.PaddleSize;
            ProjectileSize = gParams.ProjectileSize;
            BallRadius = gParams.BallRadius;
            BlockSize = gParams.BlockSize;
            PowerUpSize = gParams.PowerUpSize;
            PowerUpBackSize = gParams.PowerUpBackSize;
            LifeOn = gParams.LifeOn;
            LifeOff = gParams.LifeOff;
            ItemScore = gParams.ItemScore;
            NumProjectilesPerShot = gParams.NumProjectilesPerShot;
            MaxNumberIndestructibleBlocks = gParams.MaxNumberIndestructibleBlocks;
            MaxNumberEmptyBlocks = gParams.MaxNumberEmptyBlocks;
            TimeBetweenPowerUpDrops = gParams.TimeBetweenPowerUpDrops;
            ScoreAttributes = gParams.ScoreAttributes;
            PaddleAnimatorController = gParams.PaddleAnimatorController;
            PadleHitTrigger = gParams.PadleHitTrigger;
            ShouldBlocksFlash = gParams.ShouldBlocksFlash;
            BallHitWallClip = gParams.BallHitWallClip;
            BallHitPaddleClip = gParams.BallHitPaddleClip;
            BallLaunchedClip = gParams.BallLaunchedClip;
            BallTrailGradient = gParams.BallTrailGradient;
            ShowOnBoarding = gParams.ShowOnBoarding;

            // Runs after TopBarSprite and TopBarHeight are copied, because it reads both.
            SetTopbar();

            GameState = MiniGameState.Ready;
            // Emitted last, so observers such as the table renderer see every copied setting when
            // they handle it.
            EmitChanges(new ArkanoidAssetsLoaded());
        }

        /// <summary>
        /// Sets the top bar's height to TopBarHeight and shifts its position by the same amount. It
        /// also moves its BoxCollider2D's centre: a collider height of 200 and a TopBarHeight of 80
        /// give offset y 100 - 40 = 60. The image object must carry a BoxCollider2D.
        /// </summary>
        void SetTopbar()
        {
            TopBarImg.sprite = TopBarSprite;
            var newSize = TopBarImg.rectTransform.sizeDelta;
            newSize.y = TopBarHeight;
            TopBarImg.rectTransform.sizeDelta = newSize;

            var newPos = TopBarImg.rectTransform.anchoredPosition;
            newPos.y = -160 + TopBarHeight;
            TopBarImg.rectTransform.anchoredPosition = newPos;

            var col = TopBarImg.gameObject.GetComponent<BoxCollider2D>();
            var newOffset = col.offset;
            newOffset.y = col.size.y * 0.5f - TopBarHeight * 0.5f;
            col.offset = newOffset;
        }

        /// <summary>
        /// Only AK_GENERATED_BLOCKS is handled outside the Playing phase.
        /// </summary>
        public override void OnDispatch(IFluxAction action)
        {
            if (action is AK_LOST_BALL)
            {
                if (GameState == MiniGameState.Playing)
                {
                    if (OnBallLost != null) OnBallLost.Invoke();

                    // With -1 lives, play never ends: each loss asks for a new ball and leaves the
                    // lives untouched.
                    if (CurrentLives == -1) //infinite lives mode
                    {
                        EmitChanges(new ArkanoidAddNewBall());
                    }
                    else 
                    {
                        // With 3 lives, the first two losses leave 2 and then 1 and each request a
                        // new ball; the third reaches 0 and ends the game as a defeat.
                        CurrentLives--;

                        if (CurrentLives == 0)
                        {
                            GameState = MiniGameState.Closed;
                            if (OnGameLost != null) OnGameLost.Invoke();

                            EmitChanges(new ArkanoidGameEnded()
                            {
                                Victory = false
                            });
                        }
                        else
                        {
                            EmitChanges(new ArkanoidAddNewBall());
                        }                        
                    }
                    
                    // Sent for every lost ball during play, including the one that ends the game
                    // and losses in infinite-lives mode.
                    EmitChanges(new ArkanoidLifeChanged());
                }
            }
            else if (action is AK_BLOCK_DESTROYED)
            {
                if (GameState == MiniGameState.Playing)
                {
                    // Each destroyed block adds ItemScore; with the default of 1, the score equals
                    // the number of blocks destroyed.
                    CurrentScore += ItemScore;
                    if (OnBlockDestroyed != null) OnBlockDestroyed.Invoke();
                    EmitChanges(new ArkanoidScoreChanged());
                }
            }
            else if (action is AK_BLOCKS_CLEARED)
            {
                if (GameState == MiniGameState.Playing)
                {
                    // Set before the delay, so lost balls or further block actions during that
                    // second are ignored and a defeat cannot follow the win.
                    GameState = MiniGameState.Closed;

                    StartCoroutine(SetVictoryWidthDelay());
                }
            }
            else if (action is AK_GENERATED_BLOCKS)
            {
                // Accepted in any phase because the table renderer reports it while the game is
                // still Ready.
                GeneratedBlocks = ((AK_GENERATED_BLOCKS)action).NumBlocks;
            }
            else if (action is AK_PADDLE_DRAG)
            {
                if (GameState == MiniGameState.Playing)
                {
                    // The table renderer starts its power-up timer when it receives this.
                    EmitChanges(new ArkanoidPaddleDrag());
                }
            }
            else if (action is MG_PICK_POWERUP)
            {
                if (GameState != MiniGameState.Playing) return;                

                var powerType = ((MG_PICK_POWERUP)action).Type;

                EmitChanges(new ArkanoidPickedPower()
                {
                    Type = powerType
                });
            }
        }

        /// <summary>
        /// Waits one second after the blocks are cleared, then emits the victory ArkanoidGameEnded
        /// and fires OnGameWon.
        /// </summary>
        IEnumerator SetVictoryWidthDelay()
        {
            yield return new WaitForSeconds(1f);

            EmitChanges(new ArkanoidGameEnded()
            {
                Victory = true
            });

            if (OnGameWon != null) OnGameWon.Invoke();
        }

        /// <summary>
        /// Runs only from Ready; calling it before LoadAssets or a second time logs an error and
        /// changes nothing.
        /// </summary>
        public void StartGame()
        {
            if (GameState != MiniGameState.Ready) {
                Debug.LogError("Tryed to start game without initialzing it");
                return;
            }

            GameState = MiniGameState.Playing;

            if (OnGameStarted != null) OnGameStarted.Invoke();
            EmitChanges(new ArkanoidGameStarted());
        }

        /// <summary>
        /// PlayOneShot lets sounds overlap on the one source. Clips left null in the params are
        /// skipped.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (m_AudioSource == null || clip == null) return;

            m_AudioSource.PlayOneShot(clip);
        }
    }
}

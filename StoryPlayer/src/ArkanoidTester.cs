/*
 * Builds and launches an Arkanoid minigame from values set on this component, for trying the game
 * out. StartGame clones GamePrefab and copies most public fields into one ArkanoidGameParams,
 * which it passes to InitializeGame. It then subscribes logging handlers to four of the store's
 * events and, two seconds later, starts the game and hides this tester object. Nothing runs until
 * StartGame is called from elsewhere; Start only logs the configured sizes.
 */
using StoryPlayer;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArkanoidTester : MonoBehaviour
{
    public ArkanoidGameAsset GamePrefab;
    public List<Sprite> BlockSpriteList;
    public List<Color> BlockColorList;
    public List<Sprite> PaddleImages;
    /// <summary>
    /// Per-frame delay handed, with PaddleImages, to the AnimatedSprite built in StartGame.
    /// </summary>
    public float Delay;
    public Sprite BallSprite;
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
    public float BarHeight;
    public Sprite BarSprite;

    public Vector2 PaddleColliderSize = new Vector2( 1,1);
    public Vector2 PaddleColliderOffset;
    public float PaddleVerticalOffset = 0;
    public Vector2 PaddleSize = new Vector2(2.0f, 0.5f);

    public Vector2 BarColliderSize = new Vector2(1.0f, 1.0f);

   

    public Vector2 BlockSize = new Vector2(1.0f, 1.0f);
    public float BallRadius = 0.35f;
    public float BallRotationSpeed = 0.0f;

    public ParticleSystem PaddleTrailParticleSystem;
    public ParticleSystem BallTrailParticleSystem;
    public ParticleSystem BallBlockHitParticleSystem;
    public ParticleSystem BallOtherHitParticleSystem;

    public bool VerticalMovementEnabled;

    public RuntimeAnimatorController PaddleAnimatorController;
    public string PadleHitTrigger;

    // Use this for initialization
    void Start()
    {
        // Only reports the configured block, paddle and ball sizes; the game itself is built by
        // StartGame.
        Debug.LogError("Tester started -" + "BlockSize: " + BlockSize + " Bar: " + PaddleSize + " Ball: " + BallRadius);
    }

   public void StartGame()
    {
           // A fresh clone on every call, so calling StartGame twice gives two separate games,
           // each with its own listeners and delayed start.
           ArkanoidGameAsset current = Instantiate<ArkanoidGameAsset>(GamePrefab);
            // Bundles PaddleImages and Delay into the AnimatedSprite passed as PaddleSprite.
            AnimatedSprite paddle = new AnimatedSprite();
            paddle.SpriteList = PaddleImages;
            paddle.Delay = Delay;
            // Most names carry over directly. BarHeight and BarSprite become TopBarHeight and
            // TopBarSprite, and ScoreAttributes is fixed here to 30-point white text prefixed
            // "Score: ".
            ArkanoidGameParams gameAttributes = new ArkanoidGameParams {


                BlockSpriteList = BlockSpriteList,
                BlockColorList = BlockColorList,
                PaddleSprite = paddle,
                BallSprite = BallSprite,
                BlockFrontLayer = BlockFrontLayer,
                BallColisionClip = BallColisionClip,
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
                BallRotationSpeed = BallRotationSpeed,
                PaddleTrailParticleSystem = PaddleTrailParticleSystem,
                BallTrailParticleSystem= BallTrailParticleSystem,
                BallBlockHitParticleSystem= BallBlockHitParticleSystem,
                BallOtherHitParticleSystem = BallOtherHitParticleSystem,
                BallHitWallClip = BallHitWallClip,
                BallHitPaddleClip=BallHitPaddleClip,
                BallLaunchedClip = BallLaunchedClip,
                ScoreAttributes = new GameTextAttributes() { FontSize = 30, TextColor = Color.white, DefaultText = "Score: "},


            };                
            // The new game receives its values before anything subscribes to it or starts it.
            current.InitializeGame(gameAttributes);

            //--->>> How to listen game events <<<---
            current.Store.OnGameStarted.AddListener(GameStartedEvent);
            current.Store.OnGameEnded.AddListener(GameEndedEvent);
            current.Store.OnBallLost.AddListener(OnLostBallEvent);
            current.Store.OnBlockDestroyed.AddListener(OnBlockDestroyedEvent);

            // Starting is deferred through DelayedStart instead of calling current.StartGame here.
            StartCoroutine(DelayedStart(current));
            
        
    }

    /// <summary>
    /// Waits two seconds, starts the game, then deactivates this tester. Deactivation comes last
    /// because disabling the object halts coroutines running on it, so doing it first would stop
    /// this one before StartGame.
    /// </summary>
    IEnumerator DelayedStart(ArkanoidGameAsset game)
    {
        yield return new WaitForSeconds(2);
        game.StartGame();
        gameObject.SetActive(false);

    }

    /// <summary>
    /// These four handlers only write an error-level log line for each event.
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

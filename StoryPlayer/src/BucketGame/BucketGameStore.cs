/*
 * Holds the state, score and loaded assets of the bucket catching minigame as a Flux store on
 * SPDispatcher. Initialize measures the camera's world rectangle, LoadAssets copies everything
 * from BucketGameParams and sets the state to Ready, and StartGame switches it to Playing.
 * OnDispatch acts only while Playing. A caught item changes the score and may end the game. Lost
 * items, moves and power pickups are passed on as UnityEvents or emitted events.
 */
using UnityEngine;
using FluxUnity;
using System.Collections.Generic;
using UnityEngine.Events;
using StoryPlayer.OnBoarding;

namespace StoryPlayer.BucketGame
{
    public class BucketGameStore : FluxBaseMonoBehaviourStore<BucketGameStore>
    {
        public UnityEvent OnGameStarted;
        public UnityEvent OnGameEnded;
        public UnityEvent OnGameLost;
        public MyBoolEvent OnItemCatch;
        public MyBoolEvent OnItemLost;
        public Canvas GameCanvas;
        public Canvas BarMoverCanvas;

        /// <summary>
        /// Identifier this store reports to the Flux base class.
        /// </summary>
        public override int FluxStoreID => 4;
        public override IFluxDispatcher Dispatcher => FluxDispatcher<SPDispatcher>.Instance;


        public AudioClip GoodPopClip { get; private set; }
        public AudioClip BadPopClip { get; private set; }
        public AudioClip VictoryClip { get; private set; }
        public AudioClip PowerCollectSound { get; private set; }
        public AudioClip PowerShieldActivatedSound { get; private set; }
        public AudioClip PowerMagnetActivatedSound { get; private set; }
        public List<AnimatedSprite> GoodImages { get; private set; }
        public List<AnimatedSprite> BadImages { get; private set; }
        public Sprite GoodItemBackImage { get; private set; }
        public Sprite BadItemBackImage { get; private set; }
        public AnimatedSprite PowerBackSprite { get; private set; }
        public Sprite PowerSprite { get; private set; }
        public MinigameDifficulty Difficulty { get; private set; }
        public MiniGameState GameState { get; private set; }
        public Rect ScreenRect { get; private set; }
        public AnimatedSprite PaddleAnimatedSprite { get; private set; }
        public ParticleSystem PaddleTrailParticleSystem { get; private set; }
        public Vector2 PaddleTrailCenterOffset { get; private set; }
        public ParticleSystem GoodHitParticleSystem { get; private set; }
        public ParticleSystem BadHitParticleSystem { get; private set; }


        public Vector2 PaddleSize { get; private set; }
        public Vector2 PaddleColliderSize { get; private set; }
        public Vector2 PaddleColliderOffset { get; private set; }
        public Vector2 ItemSize { get; private set; }
        public Vector2 OptionalRelativeSize { get; private set; }
        public Vector2 PowerSize { get; private set; }
        public Vector2 PowerBackSize { get; private set; }
        public GameTextAttributes ScoreAttributes { get; private set; }
        public RandomValue BackItemRotationSpeed { get; private set; }
        public RandomValue MovementFuzzyness { get; private set; }

        public float ItemSizeVariance { get; private set; }
        public float ShieldRadius { get; private set; }
        public int CurrentScore { get; private set; }
        public RuntimeAnimatorController PaddleAnimatorController { get; private set; }
        public string PadleHitTrigger { get; private set; }
        public float ItemFallBaseSpeed { get; private set; }
        public int TargetScore { get; private set; }
        public bool ShowOnBoarding { get; private set; }
        public bool ShowTrailEffect { get; private set; }

        [SerializeField] private BucketOnBoarding m_OnBoarding;

        private int m_GoodItemScore;
        private int m_BadItemScore;

        protected override void Initialize()
        {
            GameState = MiniGameState.Initializing;

            // Screen point (width, height) is the top-right corner, and (0, 0) is the bottom-left.
            var screenBorderPoint = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0.0f)); //top right point
            var secondPoint = Camera.main.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, 0.0f)); //botton left point
            // X is the left edge and Y is the top edge. Height is bottom minus top, so it is
            // negative when world Y points up. A camera spanning -5 to 5 vertically gives y = 5
            // and height = -10.
            ScreenRect = new Rect(secondPoint.x, screenBorderPoint.y, screenBorderPoint.x - secondPoint.x, secondPoint.y - screenBorderPoint.y);

            GameCanvas.worldCamera = Camera.main;
            BarMoverCanvas.worldCamera = Camera.main;
        }

        public void LoadAssets(BucketGameParams gParams)
        {
            PaddleAnimatedSprite = gParams.PaddleAnimatedSprite;
            TargetScore = gParams.TargetScore;
            m_GoodItemScore = gParams.GoodItemScore;
            m_BadItemScore = gParams.BadItemScore;
            Difficulty = gParams.Difficulty;
            OptionalRelativeSize = gParams.OptionalRelativeSize;
            PowerBackSize = gParams.PowerUpBackSize;
            PowerSize = gParams.PowerUpSize;
            GoodImages = gParams.GoodImages;
            BadImages = gParams.BadImages;
            GoodItemBackImage = gParams.GoodItemBackImage;
            BadItemBackImage = gParams.BadItemBackImage;
            PowerSprite = gParams.PowerSprite;
            PowerBackSprite = gParams.PowerBackSprite;
            PaddleColliderOffset = gParams.PaddleColliderOffset;
            ShieldRadius = gParams.ShieldRadius;
            GoodPopClip = gParams.GoodPopClip;
            BadPopClip = gParams.BadPopClip;
            VictoryClip = gParams.VictoryClip;
            PowerCollectSound = gParams.PowerCollectedSound;
            PowerShieldActivatedSound = gParams.PowerShieldActivatedSound;
            PowerMagnetActivatedSound = gParams.PowerMagnetActivatedSound;
            PaddleColliderSize = gParams.PaddleColliderSize;
            PaddleSize = gParams.PaddleSize;
            ItemSize = gParams.ItemSize;
            ScoreAttributes = gParams.ScoreAttributes;
            PaddleAnimatorController = gParams.PaddleAnimatorController;
            PadleHitTrigger = gParams.PadleHitTrigger;
            ItemFallBaseSpeed = gParams.ItemFallBaseSpeed;
            BackItemRotationSpeed = gParams.BackItemRotationSpeed;
            PaddleTrailParticleSystem = gParams.TrailParticleSystem;
            GoodHitParticleSystem = gParams.GoodHitParticleSystem;
            BadHitParticleSystem = gParams.BadHitParticleSystem;
            PaddleTrailCenterOffset = gParams.PaddleTrailCenterOffset;
            
            MovementFuzzyness = gParams.MovimentFuzzyness;
            // An inverted range becomes a narrow range starting at Min. For example, Min 2 and Max
            // 1 becomes 2 to 2.01.
            if (MovementFuzzyness.Max < MovementFuzzyness.Min)
            {
                MovementFuzzyness = new RandomValue
                {
                    Min = MovementFuzzyness.Min,
                    Max = MovementFuzzyness.Min + 0.01f
                };
            }

            ItemSizeVariance = gParams.ItemSizeVariance;
            ShowOnBoarding = gParams.ShowOnBoarding;
            ShowTrailEffect = gParams.ShowTrailEffect;
            
            // The onboarding gets the item lists only when there are bad images; otherwise its
            // item display is closed.
            if (BadImages.Count > 0)
                m_OnBoarding.LoadItems(GoodImages, BadImages);
            else
            {
                m_OnBoarding.CloseItems();
            }
            
            // The state is set to Ready before the event is emitted, so listeners already see
            // Ready.
            GameState = MiniGameState.Ready;
            EmitChanges(new BucketAssetsLoaded());
        }

        public override void OnDispatch(IFluxAction action)
        {
            if (action is BUCKET_COUGHT_ITEM item)
            {
                if(GameState == MiniGameState.Playing)
                {
                    var data = item.State;
                    var isBad = data.IsBad;
                    var isShielded = data.IsShielded;
                
                    // A shielded bad catch costs nothing. A good catch always adds, shielded or
                    // not.
                    if (isBad && !isShielded)
                        CurrentScore -= m_BadItemScore;
                
                    if(!isBad)
                        CurrentScore += m_GoodItemScore;
                
                    // The score floors at zero. With a score of 3 and a bad item score of 5, an
                    // unshielded bad catch gives -2, which becomes 0.
                    if (CurrentScore < 0)
                        CurrentScore = 0;
                
                    OnItemCatch?.Invoke(isBad);

                    // OnGameEnded runs while the state is still Playing. Setting Closed afterwards
                    // makes later actions no-ops.
                    if (CurrentScore >= TargetScore)
                    {
                        OnGameEnded?.Invoke();
                        GameState = MiniGameState.Closed;
                        EmitChanges(new BucketGameEnded());
                    }
                    else
                        EmitChanges(new BucketScoreChanged());
                }
            }

            // Each action type is tested separately rather than with else-if. An action matching
            // none of them is ignored.
            if(action is BUCKET_LOST_ITEM lost)
            {
                if(GameState == MiniGameState.Playing)
                {
                    var isBad = lost.IsBad;
                    OnItemLost?.Invoke(isBad);
                }
            }

            if (action is BUCKET_OBJECT_MOVED moved)
            {
                if(GameState == MiniGameState.Playing)
                    EmitChanges(new BucketObjectMoved());
            }

            if (action is BucketPickedPower power)
            {
                if (GameState == MiniGameState.Playing)
                    EmitChanges(power);
            }
        }

        public void StartGame()
        {
            GameState = MiniGameState.Playing;
            OnGameStarted?.Invoke();
            EmitChanges(new BucketGameStarted());
        }
    }
}

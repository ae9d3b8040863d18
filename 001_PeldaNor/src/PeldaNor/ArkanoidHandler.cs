/*
 * Builds an Arkanoid parameter set from inspector sprites, sounds and sizes plus the current
 * child's saved progress, then instantiates the game prefab under this object and initializes it.
 * The game's store events are routed back to this handler. Start, win and loss go to the base
 * class handlers, while lost balls and destroyed blocks raise or lower the shared StarMeter that
 * the base class later turns into stars. Initalize has to run before StartGame, because StartGame
 * does nothing while no game instance exists.
 */
using StoryPlayer;
using StoryPlayer.Arkanoid;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace PeldaNor
{
	/// <summary>
	/// Handler for the Arkanoid minigame. Unlike the bucket handler, its meter changes have fixed
	/// sizes and do not depend on difficulty.
	/// </summary>
	public class ArkanoidHandler : BaseMinigameHandler
	{
		public global::StoryPlayer.Arkanoid.ArkanoidGameAsset				GamePrefab;
		public List<ArkanoidBlockInfo>			BlockSpriteList;
		public List<Sprite>						PaddleImages;
		public List<Sprite>						BallImages;
		public Sprite							LifeOn;
		public Sprite							LifeOff;
		public Vector2							PaddleSize = new Vector2(2, 0.5f);
		public Vector2							PaddleColliderSize = new Vector2(1, 1);
		public Vector2							PowerUpSize = new Vector2(0.5f, 0.5f);
		public Vector2							PowerUpBackSize = new Vector2(1.2f, 1.2f);
		public Vector2							ProjectileSize = Vector2.one;
		public Vector2							BlockSize = new Vector2(1f, 1f);
		public float							Delay;
		public AudioClip						BallHitWallSound;
		public AudioClip						BallHitPaddleSound;
		public AudioClip						BallLaunchedSound;
		public AudioClip						BlockHitSound;
		public AudioClip						BlockDestroyedSound;
		public AudioClip						LostBallSound;
		public AudioClip						VictorySound;
		public AudioClip						DefeatSound;
		public int								Lives;
		public int								ItemScore;
		public float							PaddleVerticalOffset;
		public float							BallRadius = 0.35f;
		public float							BallDirectionModifier = 2.5f;
		public float							BarHeight;
		public Sprite							BarSprite;
		public Vector2							PaddleColliderOffset;
		public Gradient							BallTrailGradient = new Gradient();
		public RuntimeAnimatorController		PaddleAnimatorController;
		public string							PadleHitTrigger;
		public bool								BlocksShouldFlash;
		public int								NumPowerUpsPerGame = 5;
		public bool								UseProjectilePowerUp;
		public bool								UseMultipleProjectilePowerUp;
		public int								ProjectilesPerShot = 4;
		public float							TimeBetweenPowerUps = 8f;
		public Sprite							ProjectileSprite;

		global::StoryPlayer.Arkanoid.ArkanoidGameAsset						m_Game;
		public override SurpriseryMiniGameType	GameType			{ get { return SurpriseryMiniGameType.Arkanoid; }}

        public override void Initalize( PlaySurpriseryGameParameters supParams, Sprite surpriseSprite, UnityAction gamefinishCallback, UnityAction meterchangeCallback)
        {
	        base.Initalize(supParams, surpriseSprite, gamefinishCallback, meterchangeCallback);

			// All four animations share one frame delay. The power-up and projectile animations
			// have a single frame, and the power-up frame is the surprise sprite passed in.
			var paddleAnim		= new AnimatedSprite { SpriteList = PaddleImages, Delay = Delay	};
			var ballAnim		= new AnimatedSprite { SpriteList = BallImages, Delay = Delay	};
			var powerUpAnim		= new AnimatedSprite { SpriteList = new List<Sprite> { surpriseSprite	}, Delay = Delay};
			var projectileAnim	= new AnimatedSprite { SpriteList = new List<Sprite> { ProjectileSprite }, Delay = Delay};
			// The saved level is clamped to 0..3 before the cast, so level 5 becomes difficulty 3
			// and a negative level becomes 0.
			var difficulty		= (MinigameDifficulty)Mathf.Clamp(FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.ArkanoidProgressLevel, 0, 3);
	        // Fully transparent (alpha 0), so score text drawn with this color is invisible.
	        var color			= new Color(0, 0, 0, 0);

			// ShowOnBoarding is true only while ArkanoidPlayedGames is zero or less, so only a
			// first game shows onboarding.
			global::StoryPlayer.Arkanoid.ArkanoidGameParams parameters = new global::StoryPlayer.Arkanoid.ArkanoidGameParams
			{
				BlockList						= BlockSpriteList,
				PaddleSprite					= paddleAnim,
				BallSprite						= ballAnim,
				PaddleSize						= PaddleSize,
				PaddleColliderSize				= PaddleColliderSize,
				PaddleColliderOffset			= PaddleColliderOffset,
				BallHitPaddleClip				= BallHitPaddleSound,
				BlockHitClip					= BlockHitSound,
				BallHitWallClip					= BallHitWallSound,
				BlockDestroyedClip				= BlockDestroyedSound,
				DefeatClip						= DefeatSound,
				LostBallClip					= LostBallSound,
				BallLaunchedClip				= BallLaunchedSound,
				VictoryClip						= VictorySound,
				Difficulty						= difficulty,
				PaddleVerticalOffset			= PaddleVerticalOffset,
				LifeOn							= LifeOn,
				LifeOff							= LifeOff,
				TopBarHeight					= BarHeight,
				TopBarSprite					= BarSprite,
				Lives							= Lives,
				ItemScore						= ItemScore,
				BallRadius						= BallRadius,
				BlockSize						= BlockSize,
				PaddleAnimatorController		= PaddleAnimatorController,
				PadleHitTrigger					= PadleHitTrigger,
				ShouldBlocksFlash				= BlocksShouldFlash,
				BallTrailGradient				= BallTrailGradient,
				TimeBetweenPowerUpDrops			= TimeBetweenPowerUps,
				NumProjectilesPerShot			= ProjectilesPerShot,
				ProjectileSize					= ProjectileSize,
				BallDirectionModifier			= BallDirectionModifier,
				PowerUpSize						= PowerUpSize,
				PowerUpBackSize					= PowerUpBackSize,
				ScoreAttributes					= new GameTextAttributes { FontSize = 30, TextColor = color, DefaultText = ""},
				ShowOnBoarding					= FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.ArkanoidPlayedGames <= 0,

			};

			// The instance is parented under this handler and kept in m_Game, which StartGame and
			// BlockDestroyedEvent read later.
			m_Game			= Instantiate(GamePrefab);

			m_Game.transform.SetParent(transform);

			m_Game.InitializeGame(parameters);

			m_Game.Store.OnGameStarted.AddListener						(GameStartedEvent);
			// Won and lost both go to GameEndedEvent, so the star reward depends only on the meter
			// and not on the outcome.
			m_Game.Store.OnGameWon.AddListener							(GameEndedEvent);
			m_Game.Store.OnGameLost.AddListener							(GameEndedEvent);
			m_Game.Store.OnBallLost.AddListener							(LostBallEvent);
			m_Game.Store.OnBlockDestroyed.AddListener					(BlockDestroyedEvent);
		}

        public override void StartGame()
		{
			// Guards against calls made before Initalize has created the game.
			if (m_Game != null)
				m_Game.StartGame();
		}

		void LostBallEvent()
		{
			// Each lost ball costs 20 meter points, floored at 0. For example, a meter of 15 drops
			// to -5 and is reset to 0.
			StarMeter -= 20;
			if (StarMeter < 0) StarMeter = 0;
            UpdateMeter();
		}


		void BlockDestroyedEvent()
		{
			// Each block adds 150 divided by the generated block count, truncated. With 40 blocks
			// that is 3.75, which becomes 3, so 34 blocks reach 102 and the meter is capped at
			// 100.
			StarMeter += (int)(100f / m_Game.Store.GeneratedBlocks * 1.5f);
			if (StarMeter > 100) StarMeter = 100;
            UpdateMeter();
		}
	}
}

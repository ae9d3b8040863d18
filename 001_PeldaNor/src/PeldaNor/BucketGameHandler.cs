/*
 * Sets up the bucket catching minigame. It reads the child's bucket progress level, derives
 * difficulty-scaled meter rewards and penalties, builds game parameters from inspector settings,
 * then instantiates the game prefab and subscribes to its store events. Catches and missed good
 * items move the inherited StarMeter within 0 to m_MaxProgress, and the end event lets the base
 * class convert the meter into stars. The game's own score toward TargetScore is separate from
 * this meter.
 */
using StoryPlayer;
using StoryPlayer.BucketGame;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace PeldaNor
{
	/// <summary>
	/// Handler for the Bucket (Budge) minigame
	/// </summary>
	public class BucketGameHandler : BaseMinigameHandler
	{
		[Header("Game Settings")]
		[SerializeField]		global::StoryPlayer.BucketGame.BucketGameAsset			m_GamePrefab;
		[SerializeField]		int						m_TargetScore;
		[SerializeField]		int						m_GoodItemScore;
		[SerializeField]		int						m_BadItemScore;
		[SerializeField]		AudioClip				m_BackgroundSound;
		[SerializeField]		Font					m_ScoreFont;
		[SerializeField]		Color					m_ScoreColor;

		[Header("Paddle Settings")]
		[SerializeField]		List<Sprite>			m_PaddleImages;
		[SerializeField]		float					m_PaddleAnimDelay;
		[SerializeField]		Vector2					m_PaddleSize;
		[SerializeField]		Vector2					m_PaddleColliderSize = new Vector2(1, 1);
		[SerializeField]		Vector2					m_PaddleColliderOffset;
		[SerializeField]		Vector2					m_PaddleTrailOffset;
		[SerializeField]		RuntimeAnimatorController	m_PaddleAnimatorController;
		[SerializeField]		string					m_PadleHitTrigger;

		[Header("Item Settings")]
		[SerializeField]		Sprite					m_GoodItemBackImage;
		[SerializeField]		Sprite					m_BadItemBackImage;
		[SerializeField]		List<Sprite>			m_GoodImages;
		[SerializeField]		List<Sprite>			m_BadImages;
		[SerializeField]		float					m_ItemAnimDelay;
		[SerializeField]		RandomValue				m_BackItemRotationSpeed;
		[SerializeField]		RandomValue				m_MovimentFuzzyness;
		[SerializeField]		Vector2 				m_ItemSize = new Vector2(); 
		[SerializeField]		Vector2					m_OptionalRelativeSize;
		[SerializeField]		float					m_ItemFallBaseSpeed = 2.0f;
		[SerializeField]		float					m_ItemSizeVariance = 0.4f;
		[SerializeField]		AudioClip   			m_GoodPopClip;
		[SerializeField]		AudioClip   			m_BadPopClip;
		[SerializeField]		AudioClip   			m_VictoryClip;

		[Header("PowerUp Settings")]
		[SerializeField]		Vector2					m_PowerUpSize = Vector2.one;
		[SerializeField]		Vector2					m_PowerUpBackSize = Vector2.one;
		[SerializeField]		List<Sprite>			m_PowerBackSprite;
		[SerializeField]		float					m_ShieldRadius;

		global::StoryPlayer.BucketGame.BucketGameAsset				m_Game;
		/// <summary>
		/// The progress object is cached at Initalize and read again for onboarding.
		/// </summary>
		ChildProgress				m_CurrentProgress;
		MinigameDifficulty			m_CurrentDifficulty;
		int							m_CurrentLevel;
		int							m_MissedPoints;
		int							m_GoodItemPoints;
		int							m_BadPoints;
		int							m_MaxProgress;

		/// <summary>
		/// Base meter values, each shifted by the difficulty index in Initalize.
		/// </summary>
		const int					MISS_POINTS				 = 1;
		const int					TARGET_POINTS_STEP       = 25;
		const int					MISS_STARS_BASE			 = 2;
		const int					CATCH_BAD_STARS_BASE     = 8;
		const int					CATCH_GOOD_STARS_BASE    = 10;
		const int					MAX_STARS_BASE			 = 100;
		const int					STARS_DIFFICULTY_STEP    = 1;

		public override SurpriseryMiniGameType GameType
		{
			get { return SurpriseryMiniGameType.Bucket; }
		}

		/// <summary>
		/// Gets the current score of the game
		/// </summary>
		public float CurrentScore
		{
			get { return m_Game.Store.CurrentScore; }
		}

		/// <summary>
		/// Gets the game target score
		/// </summary>
		public float TargetScore
		{
			// Adds 25 per difficulty step. For example, a base of 100 at difficulty 2 gives 150,
			// the same formula passed to the game as TargetScore.
			get { return m_TargetScore + ((int)m_CurrentDifficulty * TARGET_POINTS_STEP); }
		}

		/// <summary>
		/// Initializes the game
		/// </summary>
		public override void Initalize( PlaySurpriseryGameParameters supParams, Sprite surpriseSprite, UnityAction gamefinishCallback, UnityAction meterchangeCallback)
		{
			base.Initalize(supParams, surpriseSprite, gamefinishCallback, meterchangeCallback);

			m_CurrentProgress		= FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress;
			m_CurrentLevel			= m_CurrentProgress.BucketProgressLevel;
			// The level is clamped to 0..3, so any higher level plays at difficulty 3.
			m_CurrentDifficulty		= (MinigameDifficulty)Mathf.Clamp(m_CurrentLevel, 0, 3);
			// At difficulty 0 a miss costs 2, a bad catch costs 8, a good catch gives 10 and the
			// cap is 100. At difficulty 2 these become 4, 10, 8 and 130.
			m_MissedPoints			= MISS_STARS_BASE + (int)m_CurrentDifficulty;
			m_BadPoints				= -(CATCH_BAD_STARS_BASE + (int)m_CurrentDifficulty);
			m_GoodItemPoints		= CATCH_GOOD_STARS_BASE - (int)m_CurrentDifficulty;
			m_MaxProgress			= MAX_STARS_BASE + ((int)m_CurrentDifficulty * 15);

			AnimatedSprite	paddleAnimatedSprite	= new AnimatedSprite { SpriteList = m_PaddleImages, Delay = m_PaddleAnimDelay	};
			// Each good or bad sprite becomes a one-frame animation with the shared item delay.
			var				goodImages				= m_GoodImages.Select(sprite => new AnimatedSprite { SpriteList = new List<Sprite> { sprite}, Delay = m_ItemAnimDelay}).ToList();
			var				badImages				= m_BadImages.Select(sprite => new AnimatedSprite { SpriteList = new List<Sprite> { sprite}, Delay = m_ItemAnimDelay}).ToList();
			var				powerBackSprite			= new AnimatedSprite { SpriteList = m_PowerBackSprite, Delay = m_ItemAnimDelay	};
				

			// BadItemScore drops by one per difficulty step, the surprise sprite is used as the
			// power-up image, and onboarding shows only when no bucket games have been played.
			global::StoryPlayer.BucketGame.BucketGameParams  parameters = new global::StoryPlayer.BucketGame.BucketGameParams
			{
				PaddleAnimatedSprite					= paddleAnimatedSprite,
				PaddleSize								= m_PaddleSize,
				PaddleColliderSize						= m_PaddleColliderSize,
				PaddleColliderOffset					= m_PaddleColliderOffset,
				PaddleTrailCenterOffset					= m_PaddleTrailOffset,
				PaddleAnimatorController				= m_PaddleAnimatorController,
				PadleHitTrigger							= m_PadleHitTrigger,
				GoodImages								= goodImages,
				BadImages								= badImages,
				ItemSize								= m_ItemSize,
				GoodItemBackImage						= m_GoodItemBackImage,
				BadItemBackImage						= m_BadItemBackImage,
				OptionalRelativeSize					= m_OptionalRelativeSize,
				BackItemRotationSpeed					= m_BackItemRotationSpeed,
				MovimentFuzzyness						= m_MovimentFuzzyness,
				ItemFallBaseSpeed						= m_ItemFallBaseSpeed,
				ItemSizeVariance						= m_ItemSizeVariance,
				GoodPopClip								= m_GoodPopClip,
				BadPopClip								= m_BadPopClip,
				TargetScore								= m_TargetScore + ((int)m_CurrentDifficulty * TARGET_POINTS_STEP),
				GoodItemScore							= m_GoodItemScore,
				BadItemScore							= m_BadItemScore - (int)m_CurrentDifficulty,
				Difficulty								= m_CurrentDifficulty,
				VictoryClip								= m_VictoryClip,
				ScoreAttributes							= new GameTextAttributes { FontSize = 30, TextFont = m_ScoreFont, TextColor = m_ScoreColor, DefaultText = "" },
				ShowOnBoarding							= m_CurrentProgress.BucketPlayedGames <= 0,

				// PowerUp Settings
				PowerUpSize								= m_PowerUpSize,
				PowerUpBackSize							= m_PowerUpBackSize,
				PowerBackSprite							= powerBackSprite,
				PowerSprite								= surpriseSprite,
				ShieldRadius							= m_ShieldRadius,
				ShowTrailEffect							= true
			};

			m_Game					= Instantiate(m_GamePrefab);

			m_Game.transform.SetParent(transform);

			m_Game.InitializeGame(parameters);

			m_Game.Store.OnGameStarted.AddListener			(GameStartedEvent);
			// A single end event covers every outcome, so stars depend only on the meter.
			m_Game.Store.OnGameEnded.AddListener			(GameEndedEvent);
			m_Game.Store.OnItemCatch.AddListener(CatchedObjectEvent);
			m_Game.Store.OnItemLost.AddListener(ObjectFellEvent);
		}

		/// <summary>
		/// Does nothing until Initalize has created the game.
		/// </summary>
		public override void StartGame()
		{
			if (m_Game != null)
				m_Game.StartGame();
		}

		/// <summary>
		/// Called when ai object is catched
		/// </summary>
		/// <param name="isBad"></param>
		void CatchedObjectEvent(bool isBad)
		{
			// For example, at difficulty 0 a meter of 5 plus a bad catch gives -3, which the clamp
			// raises to 0.
			StarMeter += isBad ? m_BadPoints : m_GoodItemPoints;
			// The cap can exceed 100 at higher difficulty, which leaves room above the 71-point
			// three-star threshold.
			StarMeter = Mathf.Clamp(StarMeter, 0, m_MaxProgress);
			UpdateMeter();
		}

		/// <summary>
		/// Called when a good item has fallen on the floor
		/// </summary>
		/// <param name="isBad"></param>
		void ObjectFellEvent(bool isBad)
		{
			// If the fallen object isn't a good object stop
			if (isBad)
				return;

			// At difficulty 1 each fallen good item costs 3 points, never taking the meter below
			// 0.
			StarMeter -= m_MissedPoints;
			StarMeter = Mathf.Clamp(StarMeter, 0, m_MaxProgress);
			UpdateMeter();
		}
	}
}

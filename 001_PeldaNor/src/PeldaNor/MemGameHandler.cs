/*
 * Sets up and scores a memory card minigame. Initalize picks a difficulty level from the current
 * child's saved progress and sizes the deck and cells to match. It then builds the game
 * parameters, spawns the game prefab as a child of this handler and subscribes to the prefab's
 * store events. StartGame does nothing until Initalize has run. Each unlock result from the game
 * moves the shared star meter up or down within 0..100.
 */
using System.Collections.Generic;
using FluxUnity;
using StoryPlayer;
using StoryPlayer.MemoryGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace PeldaNor
{
	public class MemGameHandler : BaseMinigameHandler
	{
		public global::StoryPlayer.MemoryGame.MemGameAsset GamePrefab;

		public List<Sprite> CardImages;
		public List<Sprite> PowerUpBackSprite;
		public Sprite CardBackLayerSprite;
		public Sprite CardFrontLayerSprite;
		public Sprite CardBackSprite;

		public AudioClip MatchClip;
		public AudioClip WrongClip;
		public AudioClip VictoryClip;
		public AudioClip TurnClip;

		public Vector2 CellSpacing = new Vector2(5, 5);
		public Vector2 PowerUpSize = Vector2.one;
		public Vector2 PowerUpBackSize = Vector2.one;

		public Vector4 CardLayer2Offset;

		public float Delay;
		public bool ShouldAnimateCardsFacingDown = true;

		public Vector2[] CellSizesPerLevel;

		public int DebugLevel;

		private global::StoryPlayer.MemoryGame.MemGameAsset m_Game;

		private int m_SuccessPoints;
		private int m_FailPoints;

		private const int BASE_NUM_CARD_PAIRS = 3;
		public override SurpriseryMiniGameType GameType
		{
			get { return SurpriseryMiniGameType.Memory; }
		}

		public override void Initalize(PlaySurpriseryGameParameters supParams, Sprite surpriseSprite, UnityAction gamefinishCallback, UnityAction meterchangeCallback)
		{
			base.Initalize(supParams, surpriseSprite, gamefinishCallback, meterchangeCallback);

			// The level is clamped to 0..4, so CellSizesPerLevel needs five entries, and stored
			// progress above 4 plays as level 4.
			int level = Mathf.Clamp(UserManagerStore.Instance.CurrentChild.CurrentProgress.MemoryProgressLevel, 0, 4);

			Vector2 cellSize = CellSizesPerLevel[level];

			// Pairs grow with level: level 0 uses 3 and level 4 uses 7. CardImages must hold at
			// least that many sprites or GetRange throws.
			int numCardCouple = BASE_NUM_CARD_PAIRS + level;

			List<Sprite> cardImages = CardImages.GetRange(0, numCardCouple);

			// The surprise sprite joins the deck as one more card face, and below it is also
			// passed as the power-up sprite.
			cardImages.Add(surpriseSprite);

			var powerUpBack  = new AnimatedSprite
			                   {
				                   SpriteList = PowerUpBackSprite
				                 , Delay      = 0.1f
			                   };
			
			// ShowOnBoarding is true only while the child has no recorded memory games played.
			var memGameParams = new global::StoryPlayer.MemoryGame.MemGameParams
				                    {
					                    CardFrontLayerSprite        = CardFrontLayerSprite
					                  , CardBackLayerSprite         = CardBackLayerSprite
					                  , CardBackSprite              = CardBackSprite
					                  , CardImages                  = cardImages
					                  , MatchClip                   = MatchClip
					                  , WrongClip                   = WrongClip
					                  , VictoryClip                 = VictoryClip
					                  , TurnClip                    = TurnClip
					                  , CellSize                    = cellSize
					                  , CellSpacing                 = CellSpacing
					                  , PowerUpSize                 = PowerUpSize
					                  , PowerUpBackSize             = PowerUpBackSize
					                  , PowerUpSprite               = surpriseSprite
					                  , ShouldAnimateCardsFacingDown = ShouldAnimateCardsFacingDown
					                  , CardLayer2Offset            = CardLayer2Offset
					                  , ShowOnBoarding              = UserManagerStore.Instance.CurrentChild.CurrentProgress.MemoryPlayedGames <= 0
					                  , PowerUpBackSprite = powerUpBack
				                    };

			// The copy is parented under this handler so it sits in the same hierarchy.
			m_Game = Instantiate(GamePrefab);
			m_Game.transform.SetParent(transform);
			m_Game.InitializeGame(memGameParams);

			m_Game.Store.OnGameStarted.AddListener(GameStartedEvent);
			m_Game.Store.OnGameEnded.AddListener(GameEndedEvent);
			m_Game.Store.OnUnlockSuccess.AddListener(UnlockedObjectEvent);

			// Points for a successful unlock scale inversely with the number of pairs, and a miss
			// costs that amount divided by 1.6, truncated. At level 0, 100/3 gives 33 and 33/1.6 =
			// 20.6 gives 20. At level 4 the values are 14 and 8.
			m_SuccessPoints = (int)(100f / numCardCouple);
			m_FailPoints    = (int)(m_SuccessPoints / 1.6f);
		}

		public override void StartGame()
		{
			// Guards against StartGame being called before Initalize has created the game.
			if (m_Game != null)
			{
				m_Game.StartGame();
			}
		}

		/// <summary>
		/// Called by the game store on each unlock attempt: true adds the success points and false
		/// subtracts the fail points.
		/// </summary>
		public void UnlockedObjectEvent(bool value)
		{
			if (value)
			{
				StarMeter += m_SuccessPoints;
			}
			else
			{
				StarMeter -= m_FailPoints;
			}

			// Clamping keeps the meter within 0..100 before UpdateMeter reports it.
			if (StarMeter < 0)    StarMeter = 0;
			if (StarMeter > 100)  StarMeter = 100;
			UpdateMeter();
		}
	}
}

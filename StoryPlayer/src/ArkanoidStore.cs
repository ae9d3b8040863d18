/*
 * Singleton store holding the Arkanoid minigame's state and settings. LoadAssets copies an
 * ArkanoidGameParams into read-only properties, sizes the top bar and emits ArkanoidAssetsLoaded,
 * after which StartGame moves from Ready to Playing. OnDispatch turns dispatcher actions for lost
 * balls, destroyed blocks and cleared blocks into changes to lives, score and game state. Each
 * change goes to observing renderers as a refresh event and is mirrored by a UnityEvent for scene
 * wiring. Actions arriving outside Playing are ignored, except the generated-block count.
 */
using UnityEngine;
using System.Collections.Generic;
using StoryPlayerFlux;
using UnityEngine.Events;
using UnityEngine.UI;

namespace StoryPlayer
{
	public class ArkanoidStore : FluxBaseMonoBehaviourStore<ArkanoidStore> 
	{
		/*
		 * Gameobject properties
		 */
		public UnityEvent OnGameStarted;
		public UnityEvent OnGameEnded;
		public UnityEvent OnBallLost;
		public UnityEvent OnBlockDestroyed;

		public Canvas GameCanvas;
		public Canvas BarMoverCanvas;
		public Image TopBarImg;

		//specialization - this needs to be overriden by every store
		public override StoreType StoreType
		{
			get
			{
				return StoreType.MINIGAME_STORE;
			}
		}

		/*
		 * Lets do all this associated to the store, flux should not be specific for renderer
		 */

		public AudioClip BallColisionClip
		{
			get;
			private set;
		}

		public AudioClip BlockDestroyedClip
		{
			get;
			private set;
		}

		public AudioClip LostBallClip
		{
			get;
			private set;
		}

		public AudioClip VictoryClip
		{
			get;
			private set;
		}

		public AudioClip DefeatClip
		{
			get;
			private set;
		}

		public AudioClip BallHitWallClip
		{
			get;
			private set;
		}

		public AudioClip BallHitPaddleClip
		{
			get;
			private set;
		}

		public AudioClip BallLaunchedClip
		{
			get;
			private set;
		}

		public List<Sprite> BlockSpriteList
		{
			get;
			private set;
		}

		public List<Color> BlockColorList
		{
			get;
			private set;
		}

		public AnimatedSprite PaddleSprite
		{
			get;
			private set;
		}

		public Sprite BlockFrontLayer
		{
			get;
			private set;
		}

		public Sprite BallSprite
		{
			get;
			private set;
		}

		public Sprite LifeOn
		{
			get;
			private set;
		}

		public Sprite LifeOff
		{
			get;
			private set;
		}

		public MinigameDifficulty Difficulty
		{
			get;
			private set;
		}

		/// <summary>
		/// None after Initialize, Initializing then Ready during LoadAssets, Playing after
		/// StartGame, Closed when the game ends.
		/// </summary>
		public MiniGameState GameState
		{
			get;
			private set;
		}

		/// <summary>
		/// Visible world area from the main camera: x and y are the left and top edges and the
		/// height is negative, so yMax is the bottom edge.
		/// </summary>
		public Rect ScreenRect
		{
			get;
			private set;
		}

		public float BallRadius
		{
			get;
			private set;
		}

		public float BallRotationSpeed
		{
			get;
			private set;
		}

		public Vector2 BlockSize
		{
			get;
			private set;
		}

		public Vector2 PaddleSize
		{
			get;
			private set;
		}

		public float PaddleVerticalOffset
		{
			get;
			private set;
		}

		public Vector2 PaddleColliderSize
		{
			get;
			private set;
		}

		public Vector2 PaddleColliderOffset
		{
			get;
			private set;
		}

		public ParticleSystem PaddleTrailParticleSystem
		{
			get;
			private set;
		}

		public ParticleSystem BallTrailParticleSystem
		{
			get;
			private set;
		}

		public ParticleSystem BallBlockHitParticleSystem
		{
			get;
			private set;
		}

		public ParticleSystem BallOtherHitParticleSystem
		{
			get;
			private set;
		}

		public GameTextAttributes ScoreAttributes
		{
			get;
			private set;
		}

		/// <summary>
		/// Sum of ItemScore over blocks destroyed while playing.
		/// </summary>
		public int CurrentScore
		{
			get;
			private set;
		}

		public int Lives
		{
			get;
			private set;
		}

		public int ItemScore
		{
			get;
			private set;
		}

		public float TopBarHeight
		{
			get;
			private set;
		}

		public Sprite TopBarSprite
		{
			get;
			private set;
		}

		public RuntimeAnimatorController PaddleAnimatorController
		{
			get;
			private set;
		}

		public string PadleHitTrigger
		{
			get;
			private set;
		}

		/// <summary>
		/// Block count the table renderer reports through AK_GENERATED_BLOCKS.
		/// </summary>
		public int GeneratedBlocks
		{
			get;
			private set;
		}

		public bool VerticalMovementEnabled
		{
			get;
			private set;
		}

		public bool ShouldBlocksFlash
		{
			get;
			private set;
		}

		protected override void Initialize()
		{
			GameState = MiniGameState.None;

			Vector3 topRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
			Vector3 bottomLeft = Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, 0f));

			// Example: a camera showing x -5..5 and y -3..3 gives Rect(-5, 3, 10, -6), so xMax is
			// 5 and yMax is -3.
			ScreenRect = new Rect(bottomLeft.x, topRight.y, topRight.x - bottomLeft.x, bottomLeft.y - topRight.y);

			//fixing canvases
			GameCanvas.worldCamera = Camera.main;
			BarMoverCanvas.worldCamera = Camera.main;
		}

		public void LoadAssets(ArkanoidGameParams gParams)
		{
			// State stays Initializing while properties are copied; it becomes Ready, and
			// renderers are told, only after the top bar is set.
			GameState = MiniGameState.Initializing;
			/*
			 * 
			 * Signal all images that assets are loaded
			 */


			BlockSpriteList = gParams.BlockSpriteList;
			BlockColorList = gParams.BlockColorList;
			PaddleSprite = gParams.PaddleSprite;
			BallSprite = gParams.BallSprite;
			BlockFrontLayer = gParams.BlockFrontLayer;
			BallColisionClip = gParams.BallColisionClip;
			BlockDestroyedClip = gParams.BlockDestroyedClip;
			LostBallClip = gParams.LostBallClip;
			VictoryClip = gParams.VictoryClip;
			DefeatClip = gParams.DefeatClip;
			TopBarHeight = gParams.TopBarHeight;
			TopBarSprite = gParams.TopBarSprite;
			PaddleVerticalOffset = gParams.PaddleVerticalOffset;
			PaddleColliderSize = gParams.PaddleColliderSize;
			PaddleColliderOffset = gParams.PaddleColliderOffset;
			Difficulty = gParams.Difficulty;
			VerticalMovementEnabled = gParams.VerticalMovementEnabled;
			Lives = gParams.Lives;

			// Example: 8 becomes 5 and -4 becomes -1; 0 through 5 and -1 are kept.
			if(Lives > 5)
			{
				Lives = 5;
			}
			else if(Lives < -1)
			{
				Lives = -1;
			}
			PaddleSize = gParams.PaddleSize;

			BallRadius = gParams.BallRadius;
			
			BlockSize = gParams.BlockSize;

			LifeOn = gParams.LifeOn;
			LifeOff = gParams.LifeOff;

			ItemScore = gParams.ItemScore;

			ScoreAttributes = gParams.ScoreAttributes;

			BallRotationSpeed = gParams.BallRotationSpeed;

			PaddleAnimatorController = gParams.PaddleAnimatorController;
			PadleHitTrigger = gParams.PadleHitTrigger;

			PaddleTrailParticleSystem = gParams.PaddleTrailParticleSystem;
			BallTrailParticleSystem = gParams.BallTrailParticleSystem;
			BallBlockHitParticleSystem = gParams.BallBlockHitParticleSystem;
			BallOtherHitParticleSystem = gParams.BallOtherHitParticleSystem;

			ShouldBlocksFlash = gParams.ShouldBlocksFlash;

			BallHitWallClip = gParams.BallHitWallClip;
			BallHitPaddleClip = gParams.BallHitPaddleClip;
			BallLaunchedClip = gParams.BallLaunchedClip;

			SetTopbar();

			GameState = MiniGameState.Ready;
			EmitRefresh(new ArkanoidAssetsLoaded());
		}

		/// <summary>
		/// Resizes the top bar image to TopBarHeight and places it at -160 plus that height, then
		/// shifts its BoxCollider2D by half the collider height less half the bar height: collider
		/// height 2 and bar height 0.5 give offset y 0.75.
		/// </summary>
		private void SetTopbar()
		{
			TopBarImg.sprite = TopBarSprite;

			//Scalling top bar
			Vector2 sizeDelta = TopBarImg.rectTransform.sizeDelta;
			sizeDelta.y = TopBarHeight;
			TopBarImg.rectTransform.sizeDelta = sizeDelta;

			//Scalling vertical position
			Vector2 pos = TopBarImg.rectTransform.anchoredPosition;
			pos.y = -160f + TopBarHeight;
			TopBarImg.rectTransform.anchoredPosition = pos;

			BoxCollider2D c = TopBarImg.gameObject.GetComponent<BoxCollider2D>();
			Vector2 offset = c.offset;
			offset.y = c.size.y * 0.5f - TopBarHeight * 0.5f;
			c.offset = offset;

		}

		public override void OnDispatch (FluxAction action)
		{			
			switch(action.ActionType)
			{
				case FluxActionType.AK_LOST_BALL:
					if(GameState == MiniGameState.Playing)
					{
						if(OnBallLost != null)
						{
							OnBallLost.Invoke();
						}

						//infinite balls!
						if(Lives == -1)
						{
							// Unlimited lives: the ball is relaunched and nothing is counted.
							EmitRefresh(new ArkanoidAddNewBall());
						}
						else
						{
							// Example: with 3 lives, losses leave 2, then 1, each relaunching; the
							// third reaches 0, closes the game and emits a defeat.
							Lives--;	
							if(Lives == 0)
							{
								GameState = MiniGameState.Closed;

								if(OnGameEnded != null)
								{
									OnGameEnded.Invoke();
								}

								ArkanoidGameEnded ev = new ArkanoidGameEnded();
								ev.Victory = false;
								EmitRefresh(ev);
							}
							else
							{
								EmitRefresh(new ArkanoidAddNewBall());
							}
						}
					}
					break;
				case FluxActionType.AK_BLOCK_DESTROYED:
					if(GameState == MiniGameState.Playing)
					{
						// Example: 40 blocks at the default ItemScore of 1 give 40.
						CurrentScore += ItemScore;

						if(OnBlockDestroyed != null)
						{
							OnBlockDestroyed.Invoke();
						}

						EmitRefresh(new ArkanoidScoreChanged());
					}
					break;
				case FluxActionType.AK_BLOCKS_CLEARED:
					//VICTORY!
					if(GameState == MiniGameState.Playing)
					{
						// Closing first makes later lost-ball and block actions ignored; here the
						// refresh event goes out before OnGameEnded, the reverse of the defeat
						// path.
						GameState = MiniGameState.Closed;

						ArkanoidGameEnded ev = new ArkanoidGameEnded();
						ev.Victory = true;
						EmitRefresh(ev);

						if(OnGameEnded != null)
						{
							OnGameEnded.Invoke();
						}
					}
					break;
				case FluxActionType.AK_GENERATED_BLOCKS:
					if(action.Payload != null)
					{
						// A null payload leaves the previous count.
						GeneratedBlocks = System.Convert.ToInt32(action.Payload);
					}
					break;
			}


		}

		public void StartGame()
		{
			// Only valid from Ready, i.e. after LoadAssets; a second call while playing is
			// rejected too, logging an error.
			if(GameState != MiniGameState.Ready)
			{
				Debug.LogError("Tryed to start game without initialzing it");
				return;
			}

			GameState = MiniGameState.Playing;

			if(OnGameStarted != null)
			{
				OnGameStarted.Invoke();
			}

			EmitRefresh(new ArkanoidGameStarted());
		}
	}
}

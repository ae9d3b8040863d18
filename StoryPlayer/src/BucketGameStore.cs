/*
 * Holds the bucket minigame's settings and score as a Flux store. LoadAssets copies a
 * BucketGameParams into read-only properties, moves GameState from Initializing to Ready and emits
 * BucketAssetsLoaded; StartGame sets Playing and emits BucketGameStarted. While Playing,
 * OnDispatch turns caught-item actions into score changes and fires the UnityEvents, closing the
 * game with BucketGameEnded once TargetScore is reached; lost items only raise OnItemLost.
 */
using UnityEngine;
using StoryPlayerFlux;
using UnityEngine.Events;
using System.Collections.Generic;

namespace StoryPlayer{
	public class BucketGameStore : FluxBaseMonoBehaviourStore<BucketGameStore> {
		//Item Related Stuff
		public List<Sprite> GoodImages{get;private set;}
		public List<Sprite> BadImages{get;private set;}

		//Back Item Related Stuff
		public Sprite GoodItemBackImage{get;private set;}
		public Sprite BadItemBackImage{get;private set;}

		//Audio "Clips"
		public AudioClip GoodPopClip{get;private set;}
		public AudioClip BadPopClip{get;private set;}
		public AudioClip VictoryClip{get;private set;}

		//Game Basic Settings
		public MinigameDifficulty Difficulty{get;private set;}
		public MiniGameState GameState{get;private set;}
        public Rect ScreenRect{get;private set;}

		//Paddle Stuff
		public AnimatedSprite PaddleAnimatedSprite{get;private set;}
		public ParticleSystem PaddleTrailParticleSystem{get; private set;}
        public Vector2 PaddleTrailCenterOffset {get; private set;}

		//Particle System
		public ParticleSystem GoodHitParticleSystem{get; private set;}
		public ParticleSystem BadHitParticleSystem{get; private set;}

		//Position and Size of Paddle and Items
		public Vector2 PaddleSize{get;private set;}
		public Vector2 PaddleColliderSize{get;private set;}
		public Vector2 PaddleColliderOffset{get;private set;}
		public Vector2 ItemSize{get; private set;}
		public Vector2 OptionalRelativeSize{get; private set;}


		//Texts and Scores
		public GameTextAttributes ScoreAttributes{get;private set;}
		/// <summary>
		/// Points added per good catch and subtracted per bad one; only LoadAssets sets them.
		/// </summary>
		private int _GoodItemScore;
		private int _BadItemScore;
		public RandomValue BackItemRotationSpeed{get;private set;}
		public RandomValue MovementFuzzyness{get;private set;}
		/// <summary>
		/// Only OnDispatch changes this, and the clamp there keeps it from dropping below zero.
		/// </summary>
		public int CurrentScore{get;private set;}

		//Assets
		public RuntimeAnimatorController PaddleAnimatorController{get; private set;}
		public string PadleHitTrigger{get; private set;}
		public float ItemFallBaseSpeed{get;private set;}


		//Events
		public UnityEvent OnGameStarted;
		public UnityEvent OnGameEnded;
		/// <summary>
		/// Both receive the action's bool payload, true for a bad item.
		/// </summary>
		public MyBoolEvent OnItemCatch;
		public MyBoolEvent OnItemLost;

		//GameObject Related
		public Canvas GameCanvas;
		public Canvas BarMoverCanvas;

		//Target Score
		public int TargetScore{get;private set;}


		/// <summary>
		/// The key under which this store is looked up, as in FluxDispatcher.Instance[StoreType].
		/// </summary>
		override public StoreType StoreType{
			get{
				return StoreType.MINIGAME_STORE;
			}
		}

        protected override void Initialize(){
			GameState = MiniGameState.Initializing;
			// ScreenRect is in world units, anchored at the left and top edges, with a negative
			// height: if the screen corners map to (-8, -5) and (8, 5), ScreenRect is x -8, y 5,
			// width 16, height -10.
			var topRightCorner = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
		    var edgeVector = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
		    var size = topRightCorner - edgeVector;
		    ScreenRect = new Rect(edgeVector.x, topRightCorner.y, size.x, (edgeVector.y - topRightCorner.y));
		    // Camera.main must exist here, as the corner mapping above uses it too.
		    GameCanvas.worldCamera = Camera.main;
		    BarMoverCanvas.worldCamera = Camera.main;
            
		}

		/// <summary>
		/// Assigns references, so the store shares the same lists and assets as the params object.
		/// GameState becomes Ready only after every field is set, and the refresh comes last, so
		/// observers reacting to BucketAssetsLoaded read complete data.
		/// </summary>
		public void LoadAssets(BucketGameParams gParams){
			PaddleAnimatedSprite = gParams.PaddleAnimatedSprite;
			TargetScore = gParams.TargetScore;
			_GoodItemScore = gParams.GoodItemScore;
			_BadItemScore = gParams.BadItemScore;
			Difficulty = gParams.Difficulty;
			OptionalRelativeSize = gParams.OptionalRelativeSize;

			GoodImages = gParams.GoodImages;
			BadImages = gParams.BadImages;

			GoodItemBackImage = gParams.GoodItemBackImage;
			BadItemBackImage = gParams.BadItemBackImage;

			PaddleColliderOffset = gParams.PaddleColliderOffset;
			GoodPopClip = gParams.GoodPopClip;
			BadPopClip = gParams.BadPopClip;
			VictoryClip = gParams.VictoryClip;

			PaddleColliderSize = gParams.PaddleColliderSize;
			PaddleSize = gParams.PaddleSize;
			ItemSize = gParams.ItemSize;
			ScoreAttributes = gParams.ScoreAttributes;

			PaddleAnimatorController = gParams.PaddleAnimatorController;
			PadleHitTrigger = gParams.PadleHitTrigger;
			ItemFallBaseSpeed = gParams.ItemFallBaseSpeed;
			BackItemRotationSpeed = gParams.BackItemRotationSpeed;

			PaddleTrailParticleSystem = gParams.TrailParticleSystem;
			MovementFuzzyness = gParams.MovimentFuzzyness;
			GoodHitParticleSystem = gParams.GoodHitParticleSystem;
			BadHitParticleSystem = gParams.BadHitParticleSystem;
			PaddleTrailCenterOffset = gParams.PaddleTrailCenterOffset;
			GameState = MiniGameState.Ready;
			EmitRefresh(new BucketAssetsLoaded());
		}
        
		/// <summary>
		/// The payload of both actions must be a boxed bool, true meaning a bad item; actions
		/// arriving outside Playing are ignored.
		/// </summary>
		override public void OnDispatch(FluxAction action){
			switch(action.ActionType){
				case FluxActionType.BUCKET_COUGHT_ITEM:
					if(GameState == MiniGameState.Playing){
						bool isBad = (bool)action.Payload;
						if(isBad){
							// With both scores 1, a bad catch at 1 gives 0, and at 0 it gives -1,
							// which the clamp below resets to 0.
							CurrentScore -= _BadItemScore;
						}else{
							CurrentScore += _GoodItemScore;
						}

						if(CurrentScore < 0)
							CurrentScore = 0;

						if(OnItemCatch != null)
							OnItemCatch.Invoke(isBad);

						// With TargetScore 10 and GoodItemScore 1, the tenth net good catch ends
						// the game; Closed then makes later actions fail the Playing check.
						if(CurrentScore >= TargetScore){
							if(OnGameEnded != null)
								OnGameEnded.Invoke();
							GameState = MiniGameState.Closed;
							EmitRefresh(new BucketGameEnded());
						}else{
							EmitRefresh(new BucketScoreChanged());
						}
					}
					break;
				case FluxActionType.BUCKET_LOST_ITEM:
					if(GameState == MiniGameState.Playing){
						bool isBad = (bool)action.Payload;
						if(OnItemLost != null){
							OnItemLost.Invoke(isBad);
						}
					}
					break;
			}

		}

		/// <summary>
		/// Catches and losses only count after this call sets Playing.
		/// </summary>
		public void StartGame(){
			GameState = MiniGameState.Playing;
			if(OnGameStarted != null)
				OnGameStarted.Invoke();
			EmitRefresh(new BucketGameStarted());
		}
	}

}

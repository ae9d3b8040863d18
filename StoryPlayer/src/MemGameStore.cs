using UnityEngine;
using StoryPlayerFlux;
using System.Collections.Generic;
using UnityEngine.Events;

namespace StoryPlayer{
	/// <summary>
	/// Counts matched pairs and closes the game when every pair is found.
	/// </summary>
	public class MemGameStore : FluxBaseMonoBehaviourStore<MemGameStore> {
		/// <summary>
		/// The events.
		/// </summary>
		public UnityEvent OnGameStarted;
		public UnityEvent OnGameEnded;
		public MyBoolEvent OnUnlockSuccess;

		/// <summary>
		/// The reference to the game canvas.
		/// </summary>
		public Canvas GameCanvas;

		/// <summary>
		/// The match clip.
		/// </summary>
		public AudioClip MatchClip{ get; private set; }

		/// <summary>
		/// The wrong clip.
		/// </summary>
		public AudioClip WrongClip{ get; private set; }

		/// <summary>
		/// The victory clip.
		/// </summary>
		public AudioClip VictoryClip{ get; private set; }
		/// <summary>
		/// The clip emmited when the player clicks on a card.
		/// </summary>
		/// <value>The turn clip.</value>
		public AudioClip TurnClip{ get; private set; }

		/// <summary>
		/// The card image list.
		/// </summary>
		public List<Sprite> CardImages{ get; private set; }


		/// <summary>
		/// The card front layer sprite.
		/// </summary>
		public Sprite CardFrontLayerSprite{ get; private set; }
		/// <summary>
		/// The card back layer sprite.
		/// </summary>
		public Sprite CardBackLayerSprite{ get; private set; }

		/// <summary>
		/// The card back sprite.
		/// </summary>
		public Sprite CardBackSprite{ get; private set; }

		/// <summary>
		/// The paddle animated sprite.
		/// </summary>
		public AnimatedSprite PaddleAnimatedSprite{ get; private set; }

		/// <summary>
		/// The state of the game.
		/// </summary>
		public MiniGameState GameState{ get; private set; }

		/// <summary>
		/// The size of each cell.
		/// </summary>
		public Vector2 CellSize{ get; private set; }
		/// <summary>
		/// The cell spacing.
		/// </summary>
		public Vector2 CellSpacing{ get; private set; }

		/// <summary>
		/// The card layer2 offset.
		/// </summary>
		public Vector4 CardLayer2Offset{ get; private set; }

		/// <summary>
		/// The current score.
		/// </summary>
		public int CurrentScore{ get; private set; }

		/// <summary>
		/// The number of cards.
		/// </summary>
		public int NumCards{ get; private set; }

		private AudioClip _BackgrounSound;
		private int _UnlockedCards;

		/// <summary>
		/// Whether or not the cards animate down.
		/// </summary>
		public bool ShouldAnimateCardsFacingDown{get; private set;}

		override public StoreType StoreType{
			get{
				return StoreType.MINIGAME_STORE;
			}
		}

		protected override void Initialize(){
			GameState = MiniGameState.Initializing;
			GameCanvas.worldCamera = Camera.main;
		}

		/// <summary>
		/// Loads the assets of the game.
		/// </summary>
		/// <param name="gParams">Game parameters.</param>
		public void LoadAssets(MemGameParams gParams){
			// NumCards counts pairs: one per image, so the board has twice as many cards.
			NumCards = gParams.CardImages.Count;
			_UnlockedCards = 0;
			MatchClip = gParams.MatchClip;
			VictoryClip = gParams.VictoryClip;
			WrongClip = gParams.WrongClip;
			TurnClip = gParams.TurnClip;
			CardLayer2Offset = gParams.CardLayer2Offset;
			CardImages = gParams.CardImages;
			CardBackLayerSprite = gParams.CardBackLayerSprite;
			CardFrontLayerSprite = gParams.CardFrontLayerSprite;
			CardBackSprite = gParams.CardBackSprite;
			CellSize = gParams.CellSize;
			CellSpacing = gParams.CellSpacing;
			ShouldAnimateCardsFacingDown = gParams.ShouldAnimateCardsFacingDown;
			GameState = MiniGameState.Ready;
			// Renderers build the board on this event, or on Start if they register later.
			EmitRefresh(new MemAssetsLoaded());
		}

		override public void OnDispatch(FluxAction action){
			switch(action.ActionType){
				case FluxActionType.MEM_UNLOCKED_CARD:
					if(GameState == MiniGameState.Playing){
						_UnlockedCards++;
						if(OnUnlockSuccess != null){
							OnUnlockSuccess.Invoke(true);
						}
						// Game ends on the match equal to the pair count, e.g. the 8th match of 8
						// images.
						if(_UnlockedCards == NumCards){
							if(OnGameEnded != null)
								OnGameEnded.Invoke();
							// Closed makes further match and miss actions no-ops.
							GameState = MiniGameState.Closed;
							EmitRefresh(new MemGameEnded());
						}else{
							EmitRefresh(new MemScoreChanged());
						}
					}
				break;
			case FluxActionType.MEM_UNLOCK_FAILED:
					if(GameState == MiniGameState.Playing){
						if(OnUnlockSuccess != null){
							OnUnlockSuccess.Invoke(false);
						}
					}
				break;
			}
		}

		/// <summary>
		/// Only GameState and OnGameStarted change here; no refresh is emitted.
		/// </summary>
		public void StartGame(){
			GameState = MiniGameState.Playing;
			if(OnGameStarted != null)
				OnGameStarted.Invoke();
		}
	}
}

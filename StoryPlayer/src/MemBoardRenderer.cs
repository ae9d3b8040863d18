/*
 * Builds the memory board from MemGameStore and runs the flip-two-cards turn. Start registers with
 * the store and builds at once if assets are already loaded, otherwise Refresh builds on
 * MemAssetsLoaded. Cards call ProcessCard when clicked; the coroutine keeps the first card,
 * compares IDs on the second, animates the result and dispatches MEM_UNLOCKED_CARD or
 * MEM_UNLOCK_FAILED for the store to count.
 */
using UnityEngine;
using StoryPlayerFlux;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

namespace StoryPlayer{

	public class MemBoardRenderer : FluxBaseRenderer {
		public MemCard ItemPrefab;

		public Transform Root;
		public GameObject Blocker;
		private MemGameStore _Store;
		/// <summary>
		/// The grid. So that we can resize it properly if we want to increase the number of cards.
		/// </summary>
		public GridLayoutGroup Grid;

		/// <summary>
		/// The card list.
		/// </summary>
		private List<MemCard> _CardList;

		/// <summary>
		/// The first card to be flipped.
		/// </summary>
		private MemCard _FirstCard;

		/// <summary>
		/// The audio source.
		/// </summary>
		private AudioSource _AudioSource;
		/// <summary>
		/// Keeps OnDestroy from unregistering twice.
		/// </summary>
		private bool _Uregistered;

		private void Start () {
			_Store = FluxBaseMonoBehaviourStore<MemGameStore>.Instance;
			_Store.RegisterObserver (this);
			// Covers LoadAssets having run before this Start, when MemAssetsLoaded went out before
			// this observer registered.
			if(_Store.GameState >= MiniGameState.Ready){
				Initialize();
			}

		}

		override public void Refresh(IFluxEvent refreshEvent){
			if(refreshEvent is MemAssetsLoaded){
				Initialize();
			}else if(refreshEvent is MemGameEnded){
				PlayClip(_Store.VictoryClip);
			}
		}

		private void Initialize(){
			if(_CardList == null){
				_CardList = new List<MemCard> ();
			}else{
				_CardList.Clear ();
			}
			if(_AudioSource == null){
				_AudioSource = GetComponent<AudioSource> ();
			}


			var refRes = _Store.GameCanvas.GetComponent<CanvasScaler> ().referenceResolution;
			Grid.spacing = _Store.CellSpacing;
			Grid.cellSize = _Store.CellSize;
			// Reference 1920x1080, cell 150 and spacing 5 give maxX = 1920/160 - 1 = 11 and maxY =
			// 1080/160 = 6 after truncation, so 66 slots; more than 33 images triggers the
			// warning.
			int maxX = (int)(refRes.x / (_Store.CellSize.x + _Store.CellSpacing.x * 2)) - 1;
			int maxY = (int)(refRes.y / (_Store.CellSize.y + _Store.CellSpacing.y * 2));
			if(maxX * maxY < _Store.NumCards * 2){
				Debug.LogWarning ("The defined configuration does not fit inside the screen. At the current size and spacing, you can only fit: (" + maxY + ", " + maxX + ")");
			}
			// Sixteen cards give n = 4; the cap keeps n within maxY.
			int n = (int)Mathf.Sqrt (_Store.NumCards * 2);
			if(n > maxY){
				n = maxY;
			}
			Grid.constraintCount = n;
			var cardSlots = new List<MemCard> ();
			for(int i = 0; i < _Store.NumCards * 2; i++){
				var newCard = Instantiate (ItemPrefab);

				newCard.transform.SetParent (Root, false);
				
				_CardList.Add (newCard);
				cardSlots.Add (newCard);
			}
			// A copy, so removing used images leaves the store's CardImages intact. NumCards
			// equals CardImages.Count, so each pair takes a different image and the list never
			// runs short.
			var cards = new List<Sprite> (_Store.CardImages);
			for(int i = 0; i < _Store.NumCards; i++){
				int slot, j;
				// Each pair gets one random image and two random free slots, both initialized with
				// the same ID i; removing each slot after use means every card is initialized
				// exactly once.
				slot = Random.Range (0, cardSlots.Count);
				j = Random.Range (0, cards.Count);
				//First one
				cardSlots [slot].Initialize (cards [j], _Store.CardFrontLayerSprite,
					_Store.CardBackLayerSprite,
					_Store.CardBackSprite,
					_Store.CardLayer2Offset,
					i, this, _Store.ShouldAnimateCardsFacingDown);
				cardSlots.RemoveAt (slot);
				//Second one
				slot = Random.Range (0, cardSlots.Count);
				cardSlots [slot].Initialize (cards [j], _Store.CardFrontLayerSprite,
					_Store.CardBackLayerSprite,
					_Store.CardBackSprite,
					_Store.CardLayer2Offset,
					i, this, _Store.ShouldAnimateCardsFacingDown);
				cardSlots.RemoveAt (slot);
				//Remove the image since it was used
				cards.RemoveAt (j);
			}

		}

		/// <summary>
		/// Processs the card that was just pressed.
		/// </summary>
		/// <param name="newCard">The card that was just pressed.</param>
		public void ProcessCard(MemCard newCard){
			PlayClip(_Store.TurnClip);
			StartCoroutine(DoProcessCard(newCard));
		}
		/// <summary>
		/// A second click sets Blocker active for the comparison. A miss waits 0.7 s, shakes both
		/// cards for 0.6 s, waits 0.6 s and hides them; a match waits 0.7 s, scales both up and
		/// back over 0.6 s and waits 0.6 s. In either case the action is dispatched after the
		/// animation.
		/// </summary>
		private IEnumerator DoProcessCard(MemCard newCard){
			if(_FirstCard != null){
				Blocker.SetActive (true);
				if(_FirstCard.ID != newCard.ID){
					//Not a match
					yield return new WaitForSeconds (0.7f);
					PlayClip(_Store.WrongClip);
					float duration = 0.3f;
					_FirstCard.Wrong (duration * 2);
					newCard.Wrong (duration * 2);
					yield return new WaitForSeconds (duration * 2);
					_FirstCard.Hide ();
					newCard.Hide ();
					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.MEM_UNLOCK_FAILED, null));
				}else{
					yield return new WaitForSeconds (0.7f);
					PlayClip(_Store.MatchClip);
					float duration = 0.3f;
					_FirstCard.Correct (duration);
					newCard.Correct (duration);
					yield return new WaitForSeconds (duration * 2);
					FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.MEM_UNLOCKED_CARD, null));
				}
				// Clearing it makes the next click start a new pair.
				_FirstCard = null;
			}else{
				_FirstCard = newCard;

			}

			Blocker.SetActive (false);
		}
		private void PlayClip(AudioClip clip){
			if(clip == null) return;
			_AudioSource.clip = clip;
			_AudioSource.Play ();
		}

		private void OnDestroy(){
			if(!_Uregistered){
				_Uregistered = true;
				// _Store is still null if Start never ran.
				if(_Store != null){
					_Store.UnregisterObserver (this);
				}
			}
		}

	}
}

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace StoryPlayer{
	/// <summary>
	/// One card; clicks are accepted only while face down and not animating.
	/// </summary>
	public class MemCard : MonoBehaviour, IPointerClickHandler {

		/// <summary>
		/// The front and back layer image (colored image representing the card).
		/// </summary>
		public Image FrontLayerImage, MemImage, BackLayerImage;

		/// <summary>
		/// The back image (image shown when the card is face down).
		/// </summary>
		public Image BackImage;

		/// <summary>
		/// Whether or not the card is face down.
		/// </summary>
		public bool IsFaceDown{ get; private set; }

		/// <summary>
		/// The unique identified of the card (used for verification of a match). This will match with the other card this card should match.
		/// </summary>
		public int ID{ get; private set; }
		private MemBoardRenderer _Owner;
		private bool _IsAnimating;
		private RectTransform _FocusedRT;
		private RectTransform _HiddenRT;

		void Start(){
			MemImage.enabled = true;
			IsFaceDown = true;
		}

		/// <summary>
		/// Id i is shared by exactly two cards; equal ids mean a match.
		/// </summary>
		public void Initialize(Sprite mainSprite, Sprite frontLayerSprite, Sprite backLayerSprite, Sprite backSprite, Vector4 l2Offset, int id, MemBoardRenderer owner, bool ShouldAnimateWhileFacingDown){
			_Owner = owner;
			IsFaceDown = true;

			ID = id;
			BackLayerImage.sprite = backLayerSprite;
			MemImage.sprite = mainSprite;
			FrontLayerImage.sprite = frontLayerSprite;
			BackImage.sprite = backSprite;

			FrontLayerImage.type = Image.Type.Sliced;
			BackLayerImage.type = Image.Type.Sliced;
			MemImage.rectTransform.offsetMin = new Vector2(l2Offset.x, l2Offset.y);
			BackImage.rectTransform.offsetMin = MemImage.rectTransform.offsetMin;
			// z and w are right and top insets, negated because offsetMax grows outward; e.g.
			// (10,10,10,10) insets all sides by 10.
			MemImage.rectTransform.offsetMax = new Vector2(l2Offset.z * -1, l2Offset.w * -1);
			BackImage.rectTransform.offsetMax = MemImage.rectTransform.offsetMax;

			if (frontLayerSprite == null) {
				FrontLayerImage.enabled = false;
			}
			if (backLayerSprite == null) {
				BackLayerImage.enabled = false;
			}

			// Back layer starts shown and front hidden; Swap exchanges these two references after
			// each flip.
			_FocusedRT = BackLayerImage.rectTransform;
			_HiddenRT = FrontLayerImage.rectTransform;
			//Initial position is faced down.
			FrontLayerImage.rectTransform.localScale = Vector2.up;
			if (frontLayerSprite == null) {
				FrontLayerImage.enabled = false;
			}
			//Start idle animation after a few seconds.
			if(ShouldAnimateWhileFacingDown){
				// Idle animation reschedules itself forever after this first call.
				Invoke ("AnimateIdle", IdleAnimationWaitTime);
			}
		}

		/// <summary>
		/// This is how Unity 4.6 + works with uGUI events. Needs the attached object to have a GraphicsRayCaster and an EventSystem. This are added automatically when a new sprite is created.
		/// This is called when a card is clicked, but does not check whether or not that click is processed. Incase the card is busy displaying verfication and the player clicks it, it won't allow the click to pass.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnPointerClick (PointerEventData eventData){
			// Flag is set before the flip so a second click in the same frame is ignored.
			if(IsFaceDown && !_IsAnimating){
				IsFaceDown = false;
				Swap ();
				_Owner.ProcessCard (this);
			}
		}

		/// <summary>
		/// Swaps the cards from back to front and vise versa.
		/// </summary>
		private void Swap(){
			_IsAnimating = true;
			_FocusedRT.DOScaleX (0, 0.15f).OnComplete (() => {
				_HiddenRT.DOScaleX (1, 0.15f).OnComplete (() => {
					_IsAnimating = false;
					var tempFocused = _FocusedRT;
					_FocusedRT = _HiddenRT;
					_HiddenRT = tempFocused;
				});
			});
		}
		/// <summary>
		/// Hide this card again.
		/// </summary>
		public void Hide(){
			IsFaceDown = true;
			Swap ();
		}
		/// <summary>
		/// Shakes the card to signal a wrong match.
		/// </summary>
		/// <param name="duration">Duration of the shake.</param>
		public void Wrong(float duration){
			// Shake moves the front layer, but restores it to the MemImage position recorded here.
			_IsAnimating = true;
			Vector2 pos = MemImage.rectTransform.anchoredPosition;
			FrontLayerImage.rectTransform.DOShakeAnchorPos (duration, 10, 10, 90).OnComplete(() => {
				_IsAnimating = false; 
				FrontLayerImage.rectTransform.anchoredPosition = pos;
			});
		}
		/// <summary>
		/// Animates the card to signal a correct match. Scales down the card inmediately after.
		/// </summary>
		/// <param name="duration">Duration of each half of the scale animation.</param>
		public void Correct(float duration){
			_IsAnimating = true;
			MemImage.rectTransform.DOScale (new Vector3(1.4f, 1.4f, 1.4f), duration).OnComplete(()=>{
				MemImage.rectTransform.DOScale (Vector3.one, duration).OnComplete(()=>{
					_IsAnimating = false;
				});
			});
		}

		/// <summary>
		/// Animates the card on idle time when the card is facing down, if the configuration allows it (The selection of a random time, configured range, increasive scale by 1.05-1.2f, and random rotation between -10+10).
		/// </summary>
		private void AnimateIdle(){
			//Animate
			if(IsFaceDown){
				var seq = DOTween.Sequence ();
				seq.Append (transform.DOScale (Random.Range (1.05f, 1.2f), 0.3f));
				seq.Insert (0, transform.DORotate (new Vector3 (0, 0, Random.Range (-10f, 10f)), 0.3f));
				seq.Append (transform.DOScale (1, 0.3f));
				// Rotation back to zero starts when the scale-down starts, at 0.3 s.
				seq.Insert (0.3f, transform.DORotate (new Vector3 (0, 0, 0), 0.3f));
			}
			Invoke ("AnimateIdle", IdleAnimationWaitTime);
		}
		/// <summary>
		/// Selects a "random" time for the idle animation to wait until repeat the animation.
		/// </summary>
		/// <value>Wait time.</value>
		private float IdleAnimationWaitTime{
			get{
				return Random.Range (4f, 50f);
			}
		}
	}
}

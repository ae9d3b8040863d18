using System.Collections.Generic;
using UnityEngine;

namespace StoryPlayer{
	public class MemGameParams : IGameParams {
		//Audios
		public AudioClip MatchClip;
		public AudioClip WrongClip;
		public AudioClip VictoryClip;
		public AudioClip TurnClip;

		/// <summary>
		/// The card layer2 offset. Meaning that the sprite is behind the card, so that you can show the back part of the card in the offset configured.
		/// </summary>
		public Vector4 CardLayer2Offset;

		/// <summary>
		/// The card image list.
		/// </summary>
		public List<Sprite> CardImages;

		/// <summary>
		/// The sprite that is shown when the card is face down.
		/// </summary>
		public Sprite CardBackLayerSprite;
		/// <summary>
		/// The sprite that is shown behind the card (acts as a overlay to show several card designs).
		/// </summary>
		public Sprite CardFrontLayerSprite;

		/// <summary>
		/// The card back sprite (the one shown initially when it's facing down)
		/// </summary>
		public Sprite CardBackSprite;


		/// <summary>
		/// The size of the cell.
		/// </summary>
		public Vector2 CellSize;

		/// <summary>
		/// The cell spacing.
		/// </summary>
		public Vector2 CellSpacing;

		/// <summary>
		/// Whether or not the cards animate down.
		/// </summary>
		public bool ShouldAnimateCardsFacingDown;

		/// <summary>
		/// Card images and sprites stay null; CardImages must be set before LoadAssets, which reads
		/// its Count.
		/// </summary>
		static public MemGameParams GetDefault(){
			var mParams = new MemGameParams ();
			mParams.CellSize = new Vector2 (150, 150);
			mParams.CellSpacing = new Vector2 (5, 5);
			// All-zero offset: card image layers fill the card.
			mParams.CardLayer2Offset = new Vector4 ();
			return mParams;
		}
	}
}

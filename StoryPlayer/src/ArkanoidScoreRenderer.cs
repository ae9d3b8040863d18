/*
 * Shows the store's score in a UI Text: LoadAssets applies font, colour and size from
 * ScoreAttributes, and later events rewrite the text as the prefix followed by CurrentScore.
 */
using UnityEngine;
using UnityEngine.UI;
using StoryPlayerFlux;

namespace StoryPlayer
{
	public class ArkanoidScoreRenderer : FluxBaseRenderer 
	{

		public Text ScoreText;

		private ArkanoidStore _Store;
		private bool _Uregistered;

		void Start()
		{
			_Store = FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance;
			_Store.RegisterObserver(this);

			// Stays blank until assets are loaded.
			ScoreText.text = "";

			if(_Store.GameState >= MiniGameState.Ready)
			{
				LoadAssets();
			}
		}

		public override void Refresh(IFluxEvent refreshEvent)
		{
			if(refreshEvent is ArkanoidAssetsLoaded)
			{
				LoadAssets();
			}
			else if(refreshEvent != null)
			{
				// Any other non-null event, including game start, new ball and game end, rewrites
				// the text, not only ArkanoidScoreChanged.
				ScoreText.text = _Store.ScoreAttributes.DefaultText + _Store.CurrentScore.ToString();
			}
		}

		private void LoadAssets()
		{
			// Keeps the Text's current font when none is given.
			if(_Store.ScoreAttributes.TextFont != null)
			{
				ScoreText.font = _Store.ScoreAttributes.TextFont;
			}
			ScoreText.color = _Store.ScoreAttributes.TextColor;
			ScoreText.fontSize = _Store.ScoreAttributes.FontSize;
			ScoreText.text = _Store.ScoreAttributes.DefaultText + _Store.CurrentScore.ToString();
		}

		void OnDestroy()
		{
			if(!_Uregistered)
			{
				_Uregistered = true;

				if (_Store != null)
				{
					_Store.UnregisterObserver(this);
				}
			}
		}
	}
}

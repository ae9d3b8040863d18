/*
 * Displays the store's score as its configured prefix text followed by the current score, styled
 * from the store's ScoreAttributes. Start clears the text and styles it at once if assets are
 * already loading. After that, any non-null store event other than ArkanoidAssetsLoaded rewrites
 * the text, not only score changes.
 */
using UnityEngine;
using UnityEngine.UI;
using FluxUnity;

namespace StoryPlayer.Arkanoid
{
    public class ArkanoidScoreRenderer : FluxBaseRenderer
    {
        public Text ScoreText;

        private ArkanoidStore _Store;
        private bool _Uregistered;

        private void Start()
        {
            // The label is not a raycast target, so it does not catch UI pointer events.
            ScoreText.raycastTarget = false;

            _Store = FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance;
            _Store.RegisterObserver(this);

            ScoreText.text = "";

            if (_Store.GameState >= MiniGameState.LoadingAssets)
                LoadAssets();
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if(refreshEvent is ArkanoidAssetsLoaded)
            {
                LoadAssets();
            }
            else if (refreshEvent != null)
            {
                ScoreText.text = _Store.ScoreAttributes.DefaultText + _Store.CurrentScore;
            }
        }

        private void LoadAssets()
        {
            if (_Store.ScoreAttributes.TextFont != null)
                ScoreText.font = _Store.ScoreAttributes.TextFont;

            ScoreText.color = _Store.ScoreAttributes.TextColor;
            ScoreText.fontSize = _Store.ScoreAttributes.FontSize;

            ScoreText.text = _Store.ScoreAttributes.DefaultText + _Store.CurrentScore;
        }

        void OnDestroy()
        {
            if (!_Uregistered)
            {
                _Uregistered = true;
                if (_Store != null)
                    _Store.UnregisterObserver(this);
            }
        }
    }
}

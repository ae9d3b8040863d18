/*
 * Draws the bucket game's score. When the store reports its assets loaded, it renders the score
 * StoryElement with DebugFont forced as its font and keeps the StoryTextRenderer that rendering
 * produced. On each later store refresh, it writes CurrentScore into that text.
 */
using UnityEngine;
using Flux;
using PeldaNor.StoryPlayer;

namespace PeldaNor
{
    public class BucketGameScoreRenderer : FluxBaseRenderer
    {
        public Font DebugFont;

        BucketGameStore _Store;
        bool _Uregistered;
        StoryElementRenderer ElementRenderer;
        StoryTextRenderer ScoreTextRenderer;

        // Use this for initialization
        void Start()
        {
            _Store = BucketGameStore.Instance;
            _Store.RegisterObserver(this);
            ElementRenderer = gameObject.AddComponent<StoryElementRenderer>();
        }

        // Update is called once per frame
        void Update()
        {
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            // MGAssetsLoaded has to arrive before any other refresh, because ScoreTextRenderer is
            // only looked up here.
            if (refreshEvent is MGAssetsLoaded)
            {
                _Store.ScoreTextElement.Text.Attributes.Font.FontAsset = DebugFont;
                ElementRenderer.RenderElement(_Store.ScoreTextElement);
                ScoreTextRenderer = ElementRenderer.GetComponentInChildren<StoryTextRenderer>();
                Debug.LogError("Done initializing scoret text");
            }
            else if (refreshEvent != null)
            {
                // Any other event, including the game-ended one, shows the current score, so the
                // final score remains on screen.
                ScoreTextRenderer.SetText(_Store.CurrentScore.ToString(), false);
            }
        }

        void OnDestroy()
        {
            if (!_Uregistered)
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

/*
 * Shows the bucket minigame score as DefaultText followed by current/target, and pulses the text
 * when the value changes. It registers with the shared store and applies font, colour and size
 * once assets load. On every later store event it compares the store score with the last one seen:
 * a rise grows the text and flashes PointEarnedTextColor, and a fall shrinks it and flashes
 * PointLostTextColor.
 */
using DG.Tweening;

using FluxUnity;
using StoryPlayer.BucketGame;

using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer
{
    public class BucketGameScoreRenderer : FluxBaseRenderer
    {

        public Text ScoreText;
        private BucketGameStore _Store;
        private bool _Uregistered;
        public Color PointEarnedTextColor;
        public Color PointLostTextColor;
        /// <summary>
        /// Base colour each flash starts from and returns to; taken from ScoreAttributes in
        /// LoadAssets.
        /// </summary>
        Color ScoreTextInitialColor;
        /// <summary>
        /// Last score that was animated; it starts at 0, so a first positive score counts as
        /// earned.
        /// </summary>
        private int previousScore ;
        // Use this for initialization
        void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<BucketGameStore>.Instance;
            _Store.RegisterObserver(this);

            // Blank until assets load, so nothing shows before the attributes are applied.
            ScoreText.text = "";

            // Covers registering after the load event has already fired.
            if (_Store.GameState >= MiniGameState.LoadEnd)
            {
                LoadAssets();
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        //Refresh depending of flux actions
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is BucketAssetsLoaded)
            {
                LoadAssets();

            }

            else if (refreshEvent != null)
            {
              

                // An unchanged score skips both animations but still refreshes the text:
                // DefaultText "Score: " with 3 of 10 shows "Score: 3/10".
                if (_Store.CurrentScore > previousScore)
                {
                    RenderPointEarnedAnimation();
                    previousScore = _Store.CurrentScore;
                }
                else if(_Store.CurrentScore < previousScore)
                {
                    RenderPointLostAnimation();
                    previousScore = _Store.CurrentScore;
                }

                ScoreText.text = _Store.ScoreAttributes.DefaultText + _Store.CurrentScore.ToString() + "/" + _Store.TargetScore.ToString();
            }

          

            
        }

        

      

        /// <summary>
        /// Applies the score text attributes and shows the current score.
        /// </summary>
        private void LoadAssets()
        {
            // The font changes only when one is given; colour and size are always applied.
            if (_Store.ScoreAttributes.TextFont != null)
            {
                ScoreText.font = _Store.ScoreAttributes.TextFont;
            }

            ScoreText.color = _Store.ScoreAttributes.TextColor;
            ScoreTextInitialColor = _Store.ScoreAttributes.TextColor;
            ScoreText.fontSize = _Store.ScoreAttributes.FontSize;
            ScoreText.text = _Store.ScoreAttributes.DefaultText + _Store.CurrentScore.ToString() + "/" + _Store.TargetScore.ToString();
        }

        /// <summary>
        /// Unregisters at most once; _Store is still null if the object is destroyed before Start.
        /// </summary>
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

        private void RenderPointEarnedAnimation()
        {
            // Text faded below 0.01 alpha is not pulsed, which also keeps the flash from making it
            // visible.
            if(ScoreText.color.a < 0.01f)
            {
                return;
            }
            // Killing the running tweens and resetting to scale 1 stops pulses from stacking. The
            // pulse grows to 1.2 over 0.2 s and returns over 0.2 s.
            ScoreText.transform.DOKill();
            ScoreText.transform.localScale = new Vector3(1, 1, 1);
            ScoreText.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.2f).OnComplete(()=> {
                ScoreText.transform.DOScale(new Vector3(1f, 1f, 1f), 0.2f);
            });

            ScoreText.DOKill();
            ScoreText.color = ScoreTextInitialColor;
            ScoreText.DOColor(PointEarnedTextColor, 0.2f).OnComplete(() =>
            {
                ScoreText.DOColor(ScoreTextInitialColor, 0.2f);
            });
          
        }

        /// <summary>
        /// Mirrors the earned pulse, shrinking to 0.8 and flashing PointLostTextColor.
        /// </summary>
        private void RenderPointLostAnimation()
        {
            if (ScoreText.color.a < 0.01f)
            {
                return;
            }
            ScoreText.transform.DOKill();
            ScoreText.transform.localScale = new Vector3(1, 1, 1);
            ScoreText.transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.2f).OnComplete(() => {
                ScoreText.transform.DOScale(new Vector3(1f, 1f, 1f), 0.2f);
            });

            ScoreText.DOKill();
            ScoreText.color = ScoreTextInitialColor;
            ScoreText.DOColor(PointLostTextColor, 0.2f).OnComplete(() =>
            {
                ScoreText.DOColor(ScoreTextInitialColor, 0.2f);
            });
        }
    }
}

/*
 * Drives the post-level result screen from FlyAngryStore events. Start works out the next level
 * from LevelList. A ShowResultEvent moves the current bird into the result view, awards stars from
 * remaining lives, animates the progress map and overrides the game camera. LoadMapEvent swaps in
 * a loading image and stops the celebration, and ReloadSlingshotEvent hides the canvas. Replay,
 * PlayNext and Back each dispatch at most once, except that PlayNext dispatches OpenEndGame on
 * every press when there is no next level.
 */
using DG.Tweening;
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FlyAngry
{

    public class GameResultRenderer : FluxBaseRenderer
    {
        public Canvas ResultCanvas;
        public GameObject ResultView;
        public GameObject LoadingImage;
        public GameObject BackgroundImage;

        public GameObject PlayNextButton;

        public Animator StarAnimator;
        public List<Image> StarList;
        public Material GrayScaleMat;

        public Transform FlierAnchor;
        public ResultMap ResultPath;

        public CampaignLevelList LevelList;
        public Text NextLevelTx;
        private FlyAngryStore _Store;
        private bool _Uregistered;

        private bool _ShowingCamResult;

        private Vector3 _TargetPos;
        private bool _PanCamera;

        private GameObject _MapView;
        private bool _Landed;
        private bool _Animate;
        private LevelParameters _NextParams;

        private void Start()
        {
            _Store = FlyAngryStore.Instance;
            _Store.RegisterObserver(this);
            ResultCanvas.gameObject.SetActive(false);

            LoadingImage.SetActive(false);
            // The next level is the current ID + 1, so level 12 looks up 13. If LevelList lacks
            // it, _NextParams stays null and PlayNext opens the end-game screen.
            int levelID = _Store.LevelParameters.LevelID + 1;
            _NextParams = null;
            if (LevelList.LevelDictionary.ContainsKey(levelID))
            {
                _NextParams = LevelList.LevelDictionary[levelID];
            }
        }



        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is ShowResultEvent)
            {
                ShowResultEvent showEv = refreshEvent as ShowResultEvent;
                BackgroundImage.SetActive(true);
                LoadingImage.SetActive(false);
                ResultCanvas.gameObject.SetActive(true);
                ResultView.SetActive(true);
                BaseFlier bird = _Store.CurrentBird;
                // Read before reparenting, because SetParent with worldPositionStays false plus a
                // zero local position moves the bird. The map needs how far along z it got.
                float zPosTarget = bird.transform.position.z;
                Vector3 scalePlayer = bird.transform.localScale;
                bird.transform.SetParent(FlierAnchor, false);
                bird.transform.localPosition = Vector3.zero;
                bird.transform.localRotation = Quaternion.identity;

				// Scaled from its in-game scale to fit the anchor; BigRed gets the smaller factor.
				if (bird.FlierType == FlierType.BigRed)
				{
					bird.transform.localScale = scalePlayer * 0.15f;
				}
				else
				{
					bird.transform.localScale = scalePlayer * 0.2f;
				}
               
                int count = 0;
                if (showEv.Landed)
                {
                    _Landed = true;
                    _Animate = true;
                    StartCoroutine(Animate());
                    // Stars are lives left divided by team size, times 3, truncated. Examples: 3
                    // of 4 lives gives 2.25, so 2 stars; 1 of 4 gives 0.75, so 0 stars. A count of
                    // 0 fires no star trigger.
                    count = (int)((float)_Store.CurrentLives / (float)FlyAngryStore.Instance.TeamComposition.Count * 3f);
                    if (count == 3)
                        StarAnimator.SetTrigger("Stars_3");
                    else if (count == 2)
                        StarAnimator.SetTrigger("Stars_2");
                    else if (count == 1)
                        StarAnimator.SetTrigger("Stars_1");
                }
                else
                {
                    // A failed landing leaves count at 0, so every star goes gray and the bird
                    // idles instead of celebrating.
                    _Landed = false;
                    _Store.CurrentBird.SetIdle();
                }
                
                PlayNextButton.SetActive(_Landed);
                if (_Landed && _NextParams != null) {
                    NextLevelTx.text = "Level " + _NextParams.LevelID;
                } else {
                    NextLevelTx.text = "";
                }

                for(int i = 0; i < StarList.Count; i++)
                {
                    // A null material restores the Image's default look; stars at or past count
                    // get the grayscale material.
                    if(i < count)
                    {
                        StarList[i].material = null;
                    }else
                        StarList[i].material = GrayScaleMat;
                }

                ResultPath.Animate(zPosTarget, _Store.LevelParameters.LevelLength, _Store.LevelParameters.CheckPointCount, FlierPortraitDB.Instance.FList[_Store.CurrentBird.FlierType].Portrait);
                // One second later, the game camera override is pointed at (-10000, 0, -10000).
                StartCoroutine(OverrideCam());
                return;
            }

            if (refreshEvent is LoadMapEvent)
            {
                // Clearing _Animate ends the celebration loop at its next check, up to five
                // seconds later.
                _Animate = false;
                ResultView.SetActive(false);
                LoadingImage.SetActive(true);
                BackgroundImage.SetActive(false);
                return;
            }

            if(refreshEvent is ReloadSlingshotEvent)
            {
                ResultCanvas.gameObject.SetActive(false);
            }
        }

        private IEnumerator Animate()
        {
            while (_Animate)
            {
                _Store.CurrentBird.Celebrate();
                yield return new WaitForSeconds(5f);
            }
        }

        IEnumerator OverrideCam()
        {
            yield return new WaitForSeconds(1f);
            _Store.CamHandler.OverrideCamera(new Vector3(-10000f, 0f, -10000f));
        }

        private bool _Replaying;
        /// <summary>
        /// ReplayGame carries whether the bird landed; the guard allows one dispatch.
        /// </summary>
        public void Replay()
        {

            if (_Replaying)
                return;

            _Replaying = true;

            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new ReplayGame { Landed = _Landed });
        }

        private bool _PlayingNext;
        public void PlayNext()
        {

            // With no next level, every press opens the end-game screen, since this path sets no
            // guard.
            if(_NextParams == null)
            {
                FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenEndGame());
                return;
            }

            // Only a landed result advances, and only once.
            if (_PlayingNext || !_Landed || _NextParams == null)
                return;

            _PlayingNext = true;

            Debug.LogError("Playing next...");
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new PlayNext {Parameters = _NextParams});
            // PlayNext hands over the next level's parameters first, then ReplayGame is sent the
            // same way Replay sends it.
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new ReplayGame { Landed = _Landed });
        }

        bool _Closing;

        public void Back()
        {
            if (_Closing)
                return;

            _Closing = true;

            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenMainMenu());
        }


        private void OnDestroy()
        {
            if (!_Uregistered)
            {
                _Uregistered = true;
                // The null check covers destruction before Start ran.
                if(_Store != null)
                    _Store.UnregisterObserver(this);
            }
        }
    }

}

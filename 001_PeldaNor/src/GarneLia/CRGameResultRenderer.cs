/*
 * Shows the result screen of a finished game, as an observer of CRGameStore. Start registers with
 * the store, hides the UI and stars, and looks up the next level's parameters in LevelList. A
 * ShowResultEvent switches to the overlay canvas, turns off the main camera and places the current
 * vehicle on the podium. It then shows VICTORY with stars or DEFEAT. The Close, Replay and
 * PlayNext buttons dispatch navigation actions, and the shared _Click flag lets at most one of
 * them go through.
 */
using DG.Tweening;
using FluxUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarneLia
{
    public class CRGameResultRenderer : FluxBaseRenderer
    {
        public GameObject UIRoot;
        public GameObject PodiumRoot;
        public CampaignLevelList LevelList;
        public GameObject NextButton;
        public Transform VehicleRoot;
        public Canvas Canvas;
        public List<GameObject> StarList;
        public TextMeshPro LevelText;
        public TextMeshPro ResultText;
        private CRGameStore _Store;
        private bool _Uregistered;
        private bool _ReachedEnd;
        private LevelParameters _NextParams;
        /// <summary>
        /// Set by whichever button acts first, so later presses on this screen are ignored.
        /// </summary>
        private bool _Click;

        void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<CRGameStore>.Instance;
            _Store.RegisterObserver(this);
            Debug.Log(FluxBaseMonoBehaviourStore<CRNavigationStore>.Instance.ToString());
            UIRoot.SetActive(false);
            // The next level is the current LevelID plus one. If LevelList has no such key,
            // _NextParams stays null and PlayNext goes to the end game instead.
            var level = _Store.LevelParameters.LevelID + 1;
            _NextParams = null;
            if (LevelList.LevelDictionary.ContainsKey(level))
            {
                _NextParams = LevelList.LevelDictionary[level];
            }
        
            for (int i = 0; i < StarList.Count; i++)
            {
                StarList[i].SetActive(false);
            }
            UIRoot.SetActive(false);
            
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is ShowResultEvent)
            {
                // The canvas is switched to overlay before the main camera is turned off.
                Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                Camera.main.gameObject.SetActive(false);
                UIRoot.SetActive(true);
                PodiumRoot.SetActive(true);
                var eve = refreshEvent as ShowResultEvent;
                LevelText.text = "Level " + _Store.LevelParameters.LevelID;
                LevelText.text = LevelText.text.ToUpper();
                _ReachedEnd = eve.ReachedGoal;
                if (_ReachedEnd)
                {
                    // The number of stars lit equals the lives left. They are only shown on a win.
                    StartCoroutine(ToggleStars(_Store.CurrentLives));
                    ResultText.text = "VICTORY";
                }
                else
                {
                    ResultText.text = "DEFEAT";
                }
                
                _Store.CurrentVehicle.Reset();
                var vehTransform = _Store.CurrentVehicle.transform;
                // Reset first, then parented without keeping its world position and placed at the
                // root's origin, facing world identity.
                vehTransform.SetParent(VehicleRoot, false);
                vehTransform.localPosition = Vector3.zero;
                vehTransform.rotation = Quaternion.identity;
                // Next is offered only after reaching the goal.
                NextButton.SetActive(_ReachedEnd);
            }
        }

        /// <summary>
        /// Waits 2 s, then sets one star per second. With 2 lives and 3 stars, star 0 turns on at 2
        /// s, star 1 at 3 s and star 2 stays off at 4 s.
        /// </summary>
        private IEnumerator ToggleStars(int stars)
        {
            yield return new WaitForSeconds(2.0f);
            for (int i = 0; i < StarList.Count; i++)
            {
                StarList[i].SetActive(i < stars);
                yield return new WaitForSeconds(1.0f);
            }
        }

        public void Close()
        {
            if (_Click) return;
            _Click = true;
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CROpenMainMenu());
        }

        public void Replay()
        {
            if (_Click) return;
            _Click = true;
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new ReplayGame()
            {
                ReachedEnd = _ReachedEnd
            });
        }

        public void PlayNext()
        {
            Debug.LogError("PlayNext");
            // When there is no next level, OpenEndGame is dispatched without checking or setting
            // _Click.
            if (_NextParams == null)
            {
                Debug.LogError("here");
                FluxDispatcher<CRDispatcher>.Instance.Dispatch(new OpenEndGame());
                return;
            }

            // Otherwise a next level needs a win and no earlier button press.
            if (_Click || !_ReachedEnd || _NextParams == null) return;

            _Click = true;
            Debug.LogError("Playing next...");
            // PlayNext is dispatched before ReplayGame, in that order, carrying the next level's
            // parameters.
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new PlayNext()
            {
                Parameters = _NextParams
            });
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new ReplayGame()
            {
                ReachedEnd = _ReachedEnd
            });
        }

        /// <summary>
        /// Unregisters once. The null check covers an object destroyed before Start cached the
        /// store.
        /// </summary>
        private void OnDestroy()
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

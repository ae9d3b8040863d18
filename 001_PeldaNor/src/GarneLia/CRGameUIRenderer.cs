/*
 * Drives the in-game HUD as an observer of CRGameStore: life icons, fuel bar, boost particles,
 * loading panel, countdown and the fade around a crash reset. Each event redraws the lives first.
 * ShowResultEvent hides the HUD, while CRStartCountdownEvent hides the loading panel and runs the
 * countdown, which dispatches CRCountDownFinished. CRCrashReset fades to black, resets the car at
 * the given node, fades back and runs the countdown again. Update polls the current vehicle every
 * frame for boost and fuel.
 */
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarneLia
{
    public class CRGameUIRenderer : FluxBaseRenderer
    {
        public GameObject Root;
        public Image FuelFillImage;
        public List<GameObject> LivesList;
        public GameObject LoadPanel;
        public GameObject StartingBlocker;
        public Image FadeImage;
        public GameObject GaugeParticles;
        public ParticleSystem BoostParticles;
        public AudioClip TurboClip;
        private CRGameStore _Store;
        private bool _Uregistered;
        public GameObject CountDownText;
        private bool _MapInitialized;

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<CRGameStore>.Instance;
            _Store.RegisterObserver(this);
            Root.SetActive(true);
            StartingBlocker.SetActive(false);
            UpdateLives(_Store.CurrentLives);
            FuelFillImage.fillAmount = _Store.FuelLevel;

            // _MapInitialized only becomes true in Refresh, so the loading panel stays up until
            // CRStartCountdownEvent.
            LoadPanel.SetActive(!_MapInitialized);
        }

        private void UpdateLives(int lives)
        {
            // Exactly three slots are used, so LivesList needs at least three entries. With 2
            // lives, slots 0 and 1 show and slot 2 hides; any count above 3 shows all three.
            for (int i = 0; i < 3; i++)
            {
                LivesList[i].SetActive(i < lives);
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            // Runs before the event checks, so every event, including the result event, redraws
            // the lives.
            UpdateLives(_Store.CurrentLives);

            if (refreshEvent is ShowResultEvent)
            {
                Root.SetActive(false);
                return;
            }

            if (refreshEvent is CRStartCountdownEvent)
            {
                _MapInitialized = true;
                LoadPanel.SetActive(false);
                StartCoroutine(StartCountdown());
            }
            else if (refreshEvent is CRGameStartedEvent	)
            {
            }
            else if (refreshEvent is LivesUpdateEvent)
            {
               
            }
            else if (refreshEvent is BoostUsedEvent)
            {
            }
            else if (refreshEvent is CRCrashReset)
            {
                WaypointNode nextWP = ((CRCrashReset)refreshEvent).ResetNode;
                StartCoroutine(ResetCar(nextWP));
            }
        }

        private void Update()
        {
            if (_Store.CurrentVehicle != null)
            {
                // Particles follow IsBoosting, and Play or Stop is only called when the two
                // disagree.
                if (_Store.CurrentVehicle.IsBoosting && !BoostParticles.isEmitting)
                {
                    BoostParticles.Play();
                }
                else if(!_Store.CurrentVehicle.IsBoosting && BoostParticles.isEmitting)
                {
                    BoostParticles.Stop();
                }

                // The store's fuel level is used directly as the image fill.
                FuelFillImage.fillAmount = _Store.FuelLevel;
            }

           
        }

        /// <summary>
        /// The countdown text appears after 1 s and CRCountDownFinished is dispatched after 4 s.
        /// The text is hidden 2 s after that.
        /// </summary>
        private IEnumerator StartCountdown()
        {
        
            yield return new WaitForSeconds(1.0f);
            CountDownText.gameObject.SetActive(true);
            yield return new WaitForSeconds(3.0f);
            
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CRCountDownFinished());
            yield return new WaitForSeconds(2.0f);
            CountDownText.SetActive(false);
        }

        private IEnumerator ResetCar(WaypointNode  resetWP)
        {
            FadeImage.gameObject.SetActive(true);
            GaugeParticles.SetActive(false);
            // The fade starts from the image's current alpha. Each frame adds deltaTime, so going
            // from 0 to opaque takes about one second, and the do-while runs at least one frame
            // even if the image is already opaque.
            Color col = FadeImage.color;
            do
            {
                col.a += Time.deltaTime;
                FadeImage.color = col;
                yield return new WaitForEndOfFrame();
            } while (col.a < 1);
            
            yield return new WaitForSeconds(0.5f);
            // The vehicle is moved halfway through the 1 s of full black, with 0.5 s on each side.
            _Store.CurrentVehicle.Reset(resetWP);
            yield return new WaitForSeconds(0.5f);
            do
            {
                col.a -= Time.deltaTime;
                FadeImage.color = col;
                yield return new WaitForEndOfFrame();
            } while (col.a > 0);
            FadeImage.gameObject.SetActive(false);
            GaugeParticles.SetActive(true);
            // Running the countdown again dispatches CRCountDownFinished once more after the
            // reset.
            StartCoroutine(StartCountdown());
        }

        private IEnumerator StartCooldown(int delay, Image img)
        {
            img.fillAmount = 0;
            // Fills in 0.1 s ticks. For example, delay 5 gives 1/5 × 0.1 = 0.02 per tick, which is
            // 50 ticks or about 5 s.
            var increment = 1.0f/delay*0.1f;
            while (img.fillAmount < 1.0f)
            {
                img.fillAmount += increment;
                yield return new WaitForSeconds(0.1f);
            }
        }

        public void UseCarBoost()
        {
            // Boost needs a current vehicle that reports CanBoost. The sound plays before the
            // vehicle is told of the double tap.
            if (_Store.CurrentVehicle != null && _Store.CurrentVehicle.CanBoost)
            {
                PlayAudio(TurboClip);
                _Store.CurrentVehicle.OnDoubleTap();
            }

        }

        public void GoBack()
        {
            FluxDispatcher<CRDispatcher>.Instance.Dispatch(new CROpenMainMenu());
        }

        private void PlayAudio(AudioClip audioClip)
        {
            if (audioClip != null)
            {
                // Played at the main camera's position with volume 10.
                AudioSource.PlayClipAtPoint(audioClip, Camera.main.transform.position,10);
            }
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

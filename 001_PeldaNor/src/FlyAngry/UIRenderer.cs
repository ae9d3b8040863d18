/*
 * Drives the in-game HUD: power bar, team slots, bonus icon, flight progress portrait, checkpoint
 * banner and power overlay. Refresh receives every store event and first redraws the power bar
 * from the store, then checks each event type in its own block and shows or hides parts of the
 * HUD. Buttons call UsePower, OpenQR and GoBack, which act through the current bird or the
 * dispatcher. Start leaves the blocker up and the bonus, progress and onboarding elements hidden
 * until events enable them.
 */
using FluxUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PeldaNor;

namespace FlyAngry
{
    public class UIRenderer : FluxBaseRenderer
    {
        public GameObject Root;
        public Text CheckpointText;

        public PowerBarControler PowerBar;

        public Image ProgressHandleImage;     
        
        public Image BoostFwdCDImage;
        
        public Animator CDAnimator;
        public Animator PowerbarAnimator;
        
        public GameObject StartingBlocker;

        public GameObject Top;
        public GameObject PathView;

        public ToyBonusHandler ToyBonusHandler;
        
        public GameSlotControl SlotControl;

        public Image BonusImage;

        public PowerOverlayControl OverlayControl;
        public Color RedPowerColor;
        public Color ChuckPowerColor;
        public Color TerrencePowerColor;

        /// <summary>
        /// Only bonuses listed here get an icon on the HUD; other bonuses stay hidden.
        /// </summary>
        public List<ToyBonusType> ValidUIBonus;

        public PowerOnboardingControl PowerOnboarding;
        
        private FlyAngryStore _Store;
        private bool _Uregistered;

        private void Start()
        {
            Screen.orientation = ScreenOrientation.Portrait;
            _Store = FlyAngryStore.Instance;
            _Store.RegisterObserver(this);
            CDAnimator.SetBool("Cooldown_bars", true);
            // The blocker stays up until TeamSelectionInitEvent removes it.
            StartingBlocker.SetActive(true);
            ToyBonusHandler.gameObject.SetActive(false);
            BonusImage.gameObject.SetActive(false);
            ProgressHandleImage.gameObject.SetActive(false);
            
            PowerOnboarding.gameObject.SetActive(false);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            // Runs for every event, so the power bar stays in step with the store whatever the
            // event was.
            PowerBar.ChangePower(_Store.PowerLevel, _Store.PowerCap);

            if (refreshEvent is ShowResultEvent)
            {
                Root.SetActive(false);
                CDAnimator.SetBool("Cooldown_bars", false);
                PathView.SetActive(false);
                BonusImage.gameObject.SetActive(false);
            }

            if (refreshEvent is TeamSelectionInitEvent)
            {
                Top.SetActive(false);
                PathView.SetActive(false);
                StartingBlocker.SetActive(false);
                
            }

            if (refreshEvent is InitSlingshotEvent)
            {
                // Team slots are refreshed here and on checkpoint load or bird freed, each time
                // the team can change.
                SlotControl.Refresh(_Store.TeamComposition);
                Top.SetActive(true);
                PathView.SetActive(true);
                CDAnimator.SetBool("Cooldown_bars", true);
                
                if (_Store.CurrentBonus.HasValue)
                {
                    var bonus = _Store.CurrentBonus.Value;
                    if (ValidUIBonus.Contains(bonus))
                    {
                        BonusImage.sprite = BonusListing.Instance.ToyInfoList[bonus].Icon;
                        BonusImage.gameObject.SetActive(true);
                        // Pops the icon in from nothing: up to 1.3 times size in 0.3 s, then
                        // settles to normal size over another 0.3 s.
                        BonusImage.rectTransform.localScale = Vector3.zero;

                        BonusImage.rectTransform.DOScale(new Vector3(1.3f, 1.3f, 1.3f), 0.3f).OnComplete(() =>
                        {
                            BonusImage.rectTransform.DOScale(Vector3.one, 0.3f);
                        });
                    }
                }
            }

            
            
            if (refreshEvent is CheckpointActivatedEvent)
            {
                StartCoroutine(ShowCheckpoint());
                _Store.CamHandler.CheckpointFlagPS.Play();
            } 
            
            
            if (refreshEvent is ReloadSlingshotEvent)
            {
                PowerBar.TryShowButton();
            }

            if (refreshEvent is LoadCheckPointEvent
               || refreshEvent is BirdFreedEvent)
            {
                PowerBar.TryShowButton();
                SlotControl.Refresh(_Store.TeamComposition);
            }

            if (refreshEvent is ToyUsedEvent)
            {
                var tEvent = refreshEvent as ToyUsedEvent;

                if (tEvent.IsEnabled)
                {
                    // A new bonus is rolled only when the toy event is enabled and no bonus is
                    // active.
                    if (!_Store.CurrentBonus.HasValue)
                        ToyBonusHandler.GenerateAndShowBonus();
                }
            }

            if (refreshEvent is SlingshotFiredEvent)
            {
                // The canvas switches to overlay once a bird is in flight.
                GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                PowerBar.TryShowButton();
                
                ProgressHandleImage.gameObject.SetActive(true);
                // The progress handle shows the portrait of the bird just fired, looked up by its
                // type.
                ProgressHandleImage.sprite = FlierPortraitDB.Instance.FList[FlyAngryStore.Instance.CurrentBird.FlierType].Portrait;
            }

            if (refreshEvent is PowerUsedEvent)
            {
                PowerBar.TryShowButton();
            }

            if (refreshEvent is PowerActivatedEvent)
            {
                if (_Store.CurrentBird != null)
                {
                    // Only three bird types have an overlay colour; any other type activates its
                    // power without an overlay.
                    switch (_Store.CurrentBird.FlierType)
                    {
    
                        case FlierType.Red:
                        {
                            OverlayControl.Start(RedPowerColor);
                            break;
                        }
                        case FlierType.Yellow:
                        {
                            OverlayControl.Start(ChuckPowerColor);
                            break;
                        }
                        case FlierType.BigRed:
                        {
                            OverlayControl.Start(TerrencePowerColor);
                            break;
                        }
                    }
                }

                PowerBar.TryShowButton();
            }

            if (refreshEvent is PowerDeactivatedEvent)
            {
                OverlayControl.DisabledOverlay();
            }

            if (refreshEvent is ShowPowerOnboardingEvent)
            {
                // Reads CurrentBird without a check, so this event needs a bird to exist.
                PowerOnboarding.Show(_Store.CurrentBird.FlierType);
            }
        }
        
        /// <summary>
        /// Sets the text fully opaque, then fades it by 0.25 alpha per second, about four seconds
        /// to vanish.
        /// </summary>
        private IEnumerator ShowCheckpoint()
        {
            var color = CheckpointText.color;
            color.a = 1;

            CheckpointText.color = color;
            
            while (color.a > 0)
            {
                color.a -= Time.deltaTime * 0.25f;
                CheckpointText.color = color;
                yield return new WaitForEndOfFrame();
            }
        }

        private IEnumerator StartCooldown(int delay, Image img)
        {
            img.fillAmount = 0;
            float increment = (1 / ((float) delay)) * 0.1f;
            while (img.fillAmount < 1f)
            {
                img.fillAmount += increment;
                yield return new WaitForSeconds(0.1f);
            }
        }
        
        public void OpenQR()
        {
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenQR());
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new StartQR());
        }

        public void UsePower()
        {
            if (_Store.CurrentBird != null)
            {
                // The power button works the same as a double tap on the flying bird.
                _Store.CurrentBird.OnDoubleTap();
            }
            
            PowerBar.TryShowButton();
        }
        private void UpdateBars()
        {
            BoostFwdCDImage.fillAmount = _Store.PowerLevel / _Store.PowerCap;
            PowerbarAnimator.SetBool("Filled", (BoostFwdCDImage.fillAmount >= 1));
        }

        public void GoBack()
        {
            // The team area is hidden before the main menu opens.
            if (_Store.TeamArea != null)
            {
                _Store.TeamArea.gameObject.SetActive(false);
            }
            
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenMainMenu());
        }

        private void OnDestroy()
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

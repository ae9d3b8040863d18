/*
 * Drives the bubble game's star HUD from WakaBubbleStore and UserManagerStore events. At game
 * start it shows the star widget, waits for the avatar frame, then shows the frame. Each pop flies
 * a pooled star from the bubble to the bar, and the fill updates when the star lands. A full bar
 * plays an animation and flies a star into the avatar frame, where it is credited on arrival. Game
 * end hides and saves the frame. Update drives the timer bar, and a change of child toggles the
 * widget.
 */
using System;
using System.Collections;
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace PeldaNor
{
    public class WakaStarsProgressRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private Image _FillImage;
        [SerializeField]
        private Image _TimerFillImage;
        [SerializeField]
        private Animator _StarAnimator;
        [SerializeField]
        private Transform _FlyStarDestination;
        [SerializeField]
        private GameObject _FlyStarCounterGameObject;
        [SerializeField]
        private GameObject _FlyStarAvatarGameObject;
        [SerializeField]
        private Canvas _FlyStarCounterGameObjectCanvas;
        [SerializeField]
        private float _InitialWaitTime;
        [SerializeField]
        private string _GameAvailableParamName;
        [SerializeField]
        private string _GameOnOffParamName;
        [SerializeField]
        private string _StarCollectedTrigger;
        /// <summary>
        /// Keeps OnDestroy from unregistering twice.
        /// </summary>
        private bool _Unregistered;

        private void Start()
        {
            FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.RegisterObserver(this);
            FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance.RegisterObserver(this);
            // The template stays inactive. Pooled copies are activated when spawned.
            _FlyStarCounterGameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                // The InstanceExists checks skip stores that are already gone during teardown.
                if (FluxBaseMonoBehaviourStore<UserManagerStore>.InstanceExists)
                {
                    FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.UnregisterObserver(this);
                }
                if (FluxBaseMonoBehaviourStore<WakaBubbleStore>.InstanceExists)
                {
                    FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance.UnregisterObserver(this);
                }
                _Unregistered = true;
            }
        }

        private bool IsWakaGameAvailable()
        {
            var userManager = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance;
            return userManager.CanWakaGameBePlayedByCurrentChild;
        }


        private IEnumerator OnGameStarted()
        {
            _StarAnimator.SetTrigger(_GameAvailableParamName);
            _StarAnimator.SetBool(_GameOnOffParamName, true);
            // The avatar frame singleton may not exist yet, so the fill and the show call wait for
            // it.
            var waitForAvatar = MonoBehaviorExt.StartCoroutine<AvatarFrameRenderer>(this, AssetSingleton<AvatarFrameRenderer>.WaitForInstance());
            yield return waitForAvatar.coroutine;
            UpdateFillAmount();

            AssetSingleton<AvatarFrameRenderer>.Instance.Show(CornerSlideType.UpperLeftHorizontal, Vector2.zero, () => { }, false, 1.5f);
        }

        private void OnStarCollected()
        {
            _StarAnimator.SetTrigger(_StarCollectedTrigger);
            SendStar();
        }

        private void OnBubblePopped(BaseWakaBubble bubble)
        {
            // Stars come from and go back to the TrashMan pool rather than being created and
            // destroyed.
            var star = TrashMan.spawn(_FlyStarCounterGameObject);
            star.SetActive(true);
            star.transform.SetParent(_FlyStarCounterGameObjectCanvas.transform, false);
            star.transform.position = bubble.transform.position;
            star.transform.DOMove(_FlyStarDestination.position, 1f).OnComplete(() =>
            {
                TrashMan.despawn(star);
                // The fill is read when the star lands, 1 s later, so it shows the store's value
                // at that moment. After a star is earned the counter is already 0 and the bar
                // empties.
                UpdateFillAmount();
            });
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is MKWakaBubbleGameStartEvent)
            {
                StartCoroutine(OnGameStarted());
            }
            else if (refreshEvent is MKWakaBubbleStarEarned)
            {
                OnStarCollected();
            }
            else if (refreshEvent is MKWakaBubblePopped)
            {
                var bubble = ((MKWakaBubblePopped)refreshEvent).Bubble;
                OnBubblePopped(bubble);
            }
            else if (refreshEvent is MKWakaBubbleGameEndEvent)
            {
                OnGameFinished();
                // The frame is hidden only if it exists.
                if (AssetSingleton<AvatarFrameRenderer>.IsInstanciated)
                {
                    AssetSingleton<AvatarFrameRenderer>.Instance.Hide();
                }
            }
            else if (refreshEvent is ActiveChildChanged)
            {
                // The widget is shown only when the current child may play the game.
                if (IsWakaGameAvailable())
                {
                    _StarAnimator.gameObject.SetActive(true);
                }
                else
                {
                    _StarAnimator.gameObject.SetActive(false);
                }
            }
        }

        private void OnGameFinished()
        {
            // Any exception from the animator or from saving the avatar is logged, so ending the
            // game does not throw out of Refresh.
            try
            {
                _StarAnimator.SetBool(_GameOnOffParamName, false);
                AssetSingleton<AvatarFrameRenderer>.Instance.Save();
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
        }

        private void UpdateFillAmount()
        {
            var store = FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance;
            // Example: 10 pops with a maximum of 25 gives 0.4.
            var fillAmount = ((float)store.CurStarPower) / store.MaxStarPower;
            // Skips starting a tween when the bar already shows this value.
            if (fillAmount != _FillImage.fillAmount)
            {
                _FillImage.DOFillAmount(fillAmount, 0.2f);
            }
        }

        private void Update()
        {
            var store = FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance;
            // Outside play the timer bar keeps its last value.
            if (store.GameState != WakaGameState.Playing)
            {
                return;
            }

            // Example: 4 s into a 10 s round gives 0.4.
            _TimerFillImage.fillAmount = (float)store.TimeElapsed / store.MaxTime;
        }

        private void SendStar()
        {
            var starHolder = AssetSingleton<AvatarFrameRenderer>.Instance.StarHolder.transform;
            var avatarCanvas = AssetSingleton<AvatarFrameRenderer>.Instance.GetComponentInChildren<Canvas>();
            var star = TrashMan.spawn(_FlyStarAvatarGameObject);
            star.SetActive(true);
            
            star.transform.SetParent(avatarCanvas.transform , false);
            star.transform.position = _FlyStarDestination.position;
            // The star takes 2 s to fly from the bar to the avatar's star holder. It is credited
            // with StarSource.MascotGame only when it arrives.
            star.transform.DOMove(starHolder.position, 2f)
                .OnComplete(() =>
                {
                    TrashMan.despawn(star);
                    AssetSingleton<AvatarFrameRenderer>.Instance.IncrementStarsNow(1 , StarSource.MascotGame);
                });
        }
    }
}

/*
 * Shows a toy hint popup when a toy is detected at a screen position, keeps the hint and an effect
 * object following later positions, and hides them again. Activating Root triggers the enable
 * handler of the PopupAnimator that Close reads from Root, which pops its elements in; Close plays
 * that animator's close and deactivates Root 0.2 s later in FinalClose. Game time is paused on
 * open and resumed on final close only in the Game state while flying, and _Closing keeps repeated
 * Close calls from scheduling more than one FinalClose until the hint is opened again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FluxUnity;

namespace FlyAngry
{
    public class ToyHintHelper : MonoBehaviour
    {
        public GameObject Root;
        public RectTransform HintRT;
        public Text QRText;
        public Text ToyText;
        public GameObject ToyFx;
        public Canvas CanvasOwner;

        private float _LastMove;
        /// <summary>
        /// Pending glide target consumed by Update; null means the hint is at rest.
        /// </summary>
        private Vector2? _MoveTo;
        private bool _Closing;

        private void Start()
        {
            // The hint starts hidden, and _Closing stays set until the first detection.
            Close();
        }

        public void OnDetect(Vector2 pos)
        {
            // && binds tighter than ||, so the hint opens in the Home state whatever the game
            // state, or in the Game state only while flying or aiming.
            if (FluxBaseStore<GameNavigationStore>.Instance.CurrentNavigationState == GameNavigationStore.GameNavigationState.Home ||
                FluxBaseStore<GameNavigationStore>.Instance.CurrentNavigationState == GameNavigationStore.GameNavigationState.Game &&
                (FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.State == GameState.Flying ||
                FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.State == GameState.Aiming))
            {
                // A fresh open starts at zero scale and activates Root before positioning; an
                // already open hint only glides to the new position.
                if (!Root.activeSelf)
                {
                    GetComponent<AudioSource>().Play();
                    QRText.text = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.GetLocalizationText("QRInfo");
                    ToyText.text = FluxBaseMonoBehaviourStore<FlyAngryConfigurationStore>.Instance.GetLocalizationText("ToyInfo");
                    HintRT.localScale = Vector3.zero;

                    Root.SetActive(true);
                    RepositionHint(pos);

                    HintRT.DOScale(1.2f, 0.25f).OnComplete(() =>
                    {
                        HintRT.DOScale(1f, 0.25f);
                    });

                    _Closing = false;
                    _LastMove = Time.time;

                    if (FluxBaseStore<GameNavigationStore>.Instance.CurrentNavigationState == GameNavigationStore.GameNavigationState.Game &&
                        FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.State == GameState.Flying)
                    {
                        // Pauses only while flying; FinalClose resumes under the same condition.
                        TimeManager.Instance.Pause();
                    }
                }
                else
                {
                    RepositionHint(pos, false);
                }

                ToyFx.SetActive(true);
            }
        }

        public void OpenQR()
        {
            // While flying, the QR flow is not started and the hint stays open.
            if (FluxBaseStore<GameNavigationStore>.Instance.CurrentNavigationState == GameNavigationStore.GameNavigationState.Game &&
                        FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.State == GameState.Flying)
            {
                return;
            }

            Close();

            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new OpenQR());
            FluxDispatcher<ABDispatcher>.Instance.Dispatch(new StartQR());
        }

        public void OnMove(Vector2 pos)
        {
            if (Root.activeSelf)
            {
                RepositionHint(pos, false);
            }
        }

        private void Update()
        {
            if (Root.activeSelf)
            {
                // Holding the O key feeds the mouse position in as a move or a detection.
                if (Input.GetKey(KeyCode.O))
                {
                    OnMove(Input.mousePosition);
                }

                if (_MoveTo != null)
                {
                    // Glides at 2500 units per second; MoveTowards lands exactly on the target, so
                    // the equality check ends the glide.
                    HintRT.anchoredPosition = Vector2.MoveTowards(HintRT.anchoredPosition, _MoveTo.Value, Time.deltaTime * 2500f);
                    if (HintRT.anchoredPosition == _MoveTo.Value)
                    {
                        _MoveTo = null;
                    }
                }
            }
            else if (Input.GetKey(KeyCode.O))
            {
                OnDetect(Input.mousePosition);
            }
        }

        public void ToyRemoved()
        {
            ToyFx.SetActive(false);
        }

        private void RepositionHint(Vector2 pos, bool instant = true)
        {
            Vector3 toyPos = pos;
            toyPos.z = 5;
            // With z set to 5, ScreenToWorldPoint puts the effect 5 units in front of the main
            // camera at the toy's screen position.
            ToyFx.transform.position = Camera.main.ScreenToWorldPoint(toyPos);

            CanvasScaler scaler = CanvasOwner.GetComponentInParent<CanvasScaler>();
            Vector2 hintSize = HintRT.sizeDelta;
            Vector2 hintAnchored = HintRT.anchoredPosition;

            Vector2 tranformedPos = new Vector2(pos.x * scaler.referenceResolution.x / Screen.width, pos.y * scaler.referenceResolution.y / Screen.height);
            hintAnchored.y = tranformedPos.y + hintSize.y * 0.5f;
            hintAnchored.x = tranformedPos.x - hintSize.x * 0.5f;

            // The final position comes from the raw screen position: y is pos.y + 500 held within
            // 500..1420 and x is pos.x - 500 held within 0..80, so pos (300, 200) gives (0, 700).
            hintAnchored.y = Mathf.Clamp(pos.y + 500, 500, 1420);
            hintAnchored.x = Mathf.Clamp(pos.x - 500, 0, 80);

            if (instant)
            {
                HintRT.anchoredPosition = hintAnchored;
            }
            else
            {
                _MoveTo = hintAnchored;
            }

            _LastMove = Time.time;
        }

        public void Close()
        {
            if (_Closing)
            {
                return;
            }

            _Closing = true;

            Root.GetComponent<PopupAnimator>().AnimateClose();
            Invoke("FinalClose", 0.2f);
        }

        private void FinalClose()
        {
            // Resumes time under the same condition that paused it on open.
            if (FluxBaseStore<GameNavigationStore>.Instance.CurrentNavigationState == GameNavigationStore.GameNavigationState.Game &&
                    FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.State == GameState.Flying)
            {
                TimeManager.Instance.Resume();
            }

            ToyFx.SetActive(false);
            Root.gameObject.SetActive(false);
        }
    }
}

/*
 * Animates a two-layer power bar toward whole-number power values. On a rise the target bar jumps
 * to the new fill with the increase sprite and the main bar climbs to it. On a drop the main bar
 * jumps down and the target bar, with the decrease sprite, slides down to it. One coroutine at a
 * time does the sliding at a quarter of the bar per second. A change in the same direction moves
 * the running coroutine's endpoint, while a reversal restarts it the other way. The power button
 * shows only when the bar is full while a bird is flying.
 */
namespace FlyAngry {

    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using DG.Tweening;
    using FluxUnity;
    public class PowerBarControler : MonoBehaviour {
        public Sprite IncreaseSprite;
        public Sprite DecreaseSprite;
        public Image MainBarImage;
        public Image TargetBarImage;
        public Animator PowerbarAnimator;

        public GameObject PowerButton; 
        /// <summary>
        /// Non-null while a slide is running; ChangePower branches on it.
        /// </summary>
        private Coroutine _UpdateCR;
        /// <summary>
        /// Read only while _UpdateCR is non-null, to tell whether an incoming change reverses the
        /// current slide.
        /// </summary>
        State _State;
        int _ActualValue = 0;

        public RectTransform Coisa;
        public Canvas OwnerCanvas;

        void Update() {

        }

        /// <summary>
        /// fValue is truncated to an int, so 7.9 and 7.0 count as the same value; with cap 10
        /// either gives a fill of 0.7.
        /// </summary>
        public void ChangePower(float fValue, int cap) {
            int val = (int)fValue;
            if (val == _ActualValue) return;
            float targetFill = (float)val / cap;
            if (_UpdateCR != null) {
                var qtd = val - _ActualValue;
                _ActualValue = val;
                // Same-direction change: the running coroutine re-reads its endpoint each frame,
                // so updating the fill is enough.
                if (qtd > 0) {
                    TargetBarImage.fillAmount = targetFill;
                    if (_State == State.Decreasing) {
                        TargetBarImage.sprite = IncreaseSprite;
                        StopCoroutine(_UpdateCR);
                        _UpdateCR = StartCoroutine(
                            UpdateMainToTarget(TargetBarImage, MainBarImage, true)
                        );
                        _State = State.Increasing;
                    }
                } else {
                    if (qtd < 0) {
                        MainBarImage.fillAmount = targetFill;
                        if (_State == State.Increasing) {
                            TargetBarImage.sprite = DecreaseSprite;
                            StopCoroutine(_UpdateCR);
                            _UpdateCR = StartCoroutine(
                                UpdateMainToTarget(MainBarImage, TargetBarImage, false)
                            );
                            _State = State.Decreasing;
                        }
                    }
                }
            } else {
                _ActualValue = val;
                // When idle and the fill already equals the target, only _ActualValue changes and
                // no coroutine starts.
                if (targetFill > MainBarImage.fillAmount) {
                    TargetBarImage.sprite = IncreaseSprite;
                    TargetBarImage.fillAmount = targetFill;
                    _UpdateCR = StartCoroutine(
                        UpdateMainToTarget(TargetBarImage, MainBarImage, true)
                    );
                    _State = State.Increasing;
                } else {
                    if (targetFill < MainBarImage.fillAmount) {
                        TargetBarImage.sprite = DecreaseSprite;
                        MainBarImage.fillAmount = targetFill;
                        _UpdateCR = StartCoroutine(
                            UpdateMainToTarget(MainBarImage, TargetBarImage, false)
                        );
                        _State = State.Decreasing;
                    }
                }
            }
        }

        /// <summary>
        /// targetBar is the endpoint and mainBar the image that moves, so the decreasing call
        /// passes the images swapped. At 0.25 per second, going from empty to full takes four
        /// seconds.
        /// </summary>
        IEnumerator UpdateMainToTarget(Image targetBar, Image mainBar, bool increase) {
            var increment = 0.25f;
            if (increase == false) increment = -0.25f;
            // The Filled flag and the button are evaluated at the start and again at the end,
            // not on every step.
            PowerbarAnimator.SetBool("Filled", mainBar.fillAmount >= 1);
            TryShowButton(mainBar);
            // Clamping each step onto the endpoint guarantees exact equality, which ends the loop.
            while(targetBar.fillAmount != mainBar.fillAmount) {
                var newTarget = mainBar.fillAmount + increment * Time.deltaTime;
                if (increment > 0) {
                    if (newTarget > targetBar.fillAmount)
                        newTarget = targetBar.fillAmount;
                } else {
                    if (newTarget < targetBar.fillAmount)
                        newTarget = targetBar.fillAmount;
                }
                mainBar.fillAmount = newTarget;
                yield return new WaitForEndOfFrame();
            }
            PowerbarAnimator.SetBool("Filled", mainBar.fillAmount >= 1);
            TryShowButton(mainBar);
            // Clearing the handle sends the next ChangePower down its idle branch.
            _UpdateCR = null;
            _State = State.Idle;
        }

        /// <summary>
        /// All three conditions must hold; otherwise the button is hidden.
        /// </summary>
        private void TryShowButton(Image mainBar) {
            bool vis = false;
            if (mainBar.fillAmount >= 1 && FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.CurrentBird != null && FluxBaseMonoBehaviourStore<FlyAngryStore>.Instance.State == GameState.Flying) {
                vis = true;
            }
            PowerButton.SetActive(vis);
        }

        /// <summary>
        /// Checks against the main bar's current fill.
        /// </summary>
        public void TryShowButton() {
            TryShowButton(this.MainBarImage);
        }

        private enum State {
            Idle,
            Increasing,
            Decreasing
        }
    }
}

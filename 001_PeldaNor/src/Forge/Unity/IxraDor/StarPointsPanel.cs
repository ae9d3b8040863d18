/*
 * Counts a star-point display up from the pre-gain total to the current total, one point per
 * animation cycle. Init must run first, and it shows current minus gained. StartAnimation then
 * queues a one-shot callback, sets the remaining count and shows the panel. OnPanelVisible starts
 * the counting coroutine, which loops until every gained point has had an increase cycle and then
 * fires and clears the callbacks.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Forge.Unity.IxraDor
{
    public class StarPointsPanel : UIObject
    {
        [SerializeField] private Text currentSpText;
        [SerializeField] private ParticleSystem starParticleSys;
        [SerializeField] private float increaseWaitTime = 0.5f;

        private event System.Action _onAnimationCompleted;
        private bool _increasing;
        private int _playerSPs = -1;
        private int _gainedSPs = -1;
        private int _displayedSPs = -1;
        private int _remainingSPs = -1;
        private Coroutine _spsIncrease_Coroutine;

        public void Init(int currentStars, int gainedStars)
        {
            _playerSPs = currentStars;
            _gainedSPs = gainedStars;
            _displayedSPs = _playerSPs - _gainedSPs;
            currentSpText.text = _displayedSPs.ToString();
        }

        public void StartAnimation(System.Action onAnimationCompleted)
        {
            // Using += lets calls made before completion stack up, and all stacked callbacks run
            // once and are then cleared.
            _onAnimationCompleted += onAnimationCompleted;
            _remainingSPs = _gainedSPs;
            Show();
        }

        private void OnPanelVisible()
        {
            if(_spsIncrease_Coroutine != null)
            {
                StopCoroutine(_spsIncrease_Coroutine);
            }
            _spsIncrease_Coroutine = StartCoroutine(SPsIncrease_Coroutine());
            AudioManager.Instance.PlayAndDestroySFX(AudioClipEnum.STAR_GAINED);
        }

        private IEnumerator SPsIncrease_Coroutine()
        {
            yield return new WaitForSeconds(increaseWaitTime);
            // Init(12, 3) shows 9 and gives three cycles, while a gain of 0 or less finishes right
            // after the initial wait.
            while (_remainingSPs > 0)
            {
                _increasing = true;
                TriggerAnimation("TriggerIncrease");
                // Only OnIncreaseAnimationCompleted clears _increasing, so each cycle waits here
                // until that method runs.
                while (_increasing)
                {
                    yield return null;
                }
                _remainingSPs--;
            }
            OnStarPointsAnimationCompleted();
            _spsIncrease_Coroutine = null;
        }

        private void IncreaseDisplayedSPs()
        {
            _displayedSPs++;
            currentSpText.text = _displayedSPs.ToString();
            starParticleSys.Play();
            AudioManager.Instance.PlayAndDestroySFX(AudioClipEnum.STAR_INCREASING);
        }

        private void OnIncreaseAnimationCompleted()
        {
            _increasing = false;
        }

        private void OnStarPointsAnimationCompleted()
        {
            if (_onAnimationCompleted != null)
            {
                _onAnimationCompleted();
                _onAnimationCompleted = null;
            }
        }
    }
}

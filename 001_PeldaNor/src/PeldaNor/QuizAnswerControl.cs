/*
 * One answer button of a quiz. SetData binds a QuizAnswer, its text, styling, click sound and
 * callback, and resets the click state so the control can be reused. OnClick reacts by answer
 * type. A valid answer plays its press animation and particles once and reports to the callback.
 * An invalid one reports, then shakes sideways and ignores clicks until the shake ends and its
 * original position is restored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

namespace PeldaNor
{
    public class QuizAnswerControl : MonoBehaviour
    {
        public delegate void QuizCallbackToggle (QuizAnswer answer);

        public Text AnswerText;
        public Animator ToggleAnimator;
        public ParticleSystem StartParticle;

        QuizAnswer _Answer;
        QuizCallbackToggle _Callback;
        Toggle _Toggle;
		/// <summary>
		/// Set once a valid answer has been clicked, so later clicks do nothing.
		/// </summary>
		bool _Validated;
        RectTransform _Rect;
        /// <summary>
        /// Anchored position before the first shake. It is kept so repeated shakes do not drift,
        /// and SetData clears it.
        /// </summary>
        Vector2? _StartPos;
        /// <summary>
        /// False while a wrong-answer shake is running.
        /// </summary>
        bool _CanClick;
        AudioSource _AudioSource;


        public void SetData(QuizAnswer qAnswer, StoryPlayer.StoryTextAttributes textAttributes, AudioClip clip, QuizCallbackToggle callback)
        {
            _Callback = null;
            _Answer = qAnswer;
            TextHelper.SetText(AnswerText, _Answer.Answer, false);
            textAttributes.SetAttributes(AnswerText);
            if (_AudioSource == null)
            {
                _AudioSource = GetComponent<AudioSource>();
            }
            _AudioSource.clip = clip;
            _Callback = callback;
            _Validated = false;
            _StartPos = null;
            _CanClick = true;
            // Stops particles still playing from a previous answer, so a reused control starts
            // without them.
            if (StartParticle.isPlaying)
            {
                StartParticle.Stop();
            }
        }

        void Start()
        {
            if (_Rect == null)
            {
                _Rect = GetComponent<RectTransform>();
            }
        }

        /// <summary>
        /// Fires the Fade trigger whatever the value of toFade.
        /// </summary>
        public void SetAlpha(bool toFade)
        {
            ToggleAnimator.SetTrigger("Fade");
        }
			
		/// <summary>
		/// Both paths need _Answer and _AudioSource from SetData; the wrong-answer path also needs
		/// _Rect, which Start assigns.
		/// </summary>
		public void OnClick ()
		{
            // Valid answers accept only the first click, so the callback fires once for them.
            if (_Answer.IsValid)
            {
                if (_Validated)
                {
                    return;
                }
                _Validated = true;
                _AudioSource.Play ();
                ToggleAnimator.SetTrigger("Pressed");
                StartParticle.Play();
                if (_Callback != null)
                {
                    _Callback (_Answer);
                }
            }
            else
            {
                // Wrong answers may be clicked again, but only after the previous shake has
                // finished.
                if (!_CanClick)
                {
                    return;
                }
                // The rest position is captured only once, before any shake has moved the button.
                if (!_StartPos.HasValue)
                {
                    _StartPos = _Rect.anchoredPosition;
                }
                _CanClick = false;
                _AudioSource.Play ();
                if (_Callback != null)
                {
                    _Callback (_Answer);
                }
                // DOTween shakes the rect for 1 s, up to 30 units on x only. On completion it
                // re-enables clicks and snaps back to the captured position, removing any leftover
                // offset.
                _Rect.DOShakePosition(1.0f, new Vector3(30.0f, 0.0f, 0.0f)).OnComplete(() =>{
                    _CanClick = true;
                    _Rect.anchoredPosition = _StartPos.Value;
                });
            }
		}

		public void ToggleActive(bool isActive){
			this.gameObject.SetActive(isActive);
		}
    }
}

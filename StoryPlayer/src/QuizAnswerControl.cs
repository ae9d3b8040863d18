/*
 * Drives one pooled quiz answer button from setup to the end of a round. SetData fills it either
 * from a QuizAnswer or as a plain button that counts as correct. OnClick then plays the correct or
 * the wrong reaction, and either reaction reports the answer through the callback. A correct click
 * also shrinks and fades every sibling answer under the same parent. OnSpawn and OnDespawn reset
 * position, scale, alpha and result images, so a reused instance starts clean. OnSpawn must run
 * before a wrong click, because that path reads the cached RectTransform.
 */
using PoolingSystem;
using StoryPlayer;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace StoryPlayer
{
    public class QuizAnswerControl : MonoBehaviour, IPoolObject
    {
        public delegate void QuizCallbackToggle(QuizAnswer answer);

        public Image BackImage;
        public StoryPlayerUIText AnswerText;
        public ParticleSystem WrongAnswerParticleSystem;
        public ParticleSystem CorrectAnswerOneShotParticleSystem;
        public ParticleSystem CorrectAnswerRotatingParticleSystem;
        public Image CorrectAnswerImage;
        public Image WrongAnswerImage;
        public bool ShowCorrectEffect = true;
        Color _TintCorrect, _TintNormal;
        QuizAnswer _Answer;
        QuizCallbackToggle _Callback;
        Toggle _Toggle;
        bool _Validated;
        RectTransform _Rect;
        Vector2? _StartPos;
        bool _CanClick;
        AudioSource _AudioSource;
        LayoutElement _AnswerElement;

        /// <summary>
        /// Sets up a real quiz answer. Whether a click counts as correct comes from
        /// qAnswer.IsValid. The tintWrong argument is not stored.
        /// </summary>
        public void SetData(QuizAnswer qAnswer, Sprite backSprite, Color tintCorrect, Color tintWrong, Color tintNormal, GameTextAttributes textAttributes, AudioClip clip, float minWidth, QuizCallbackToggle callback, bool isRTL)
        {

            // The LayoutElement is cached on the first call only, so minWidth is applied once per
            // instance and ignored on later reuses.
            if (_AnswerElement == null)
            {
                _AnswerElement = GetComponent<LayoutElement>();
                _AnswerElement.minWidth = minWidth;
            }
            AnswerText.IsRTL = isRTL;
            _Callback = null;
            _Answer = qAnswer;
            BackImage.sprite = backSprite;
            _TintCorrect = tintCorrect;
            _TintNormal = tintNormal;
            BackImage.color = _TintNormal;

            AnswerText.text = _Answer.Answer;

            textAttributes.SetAttributes(AnswerText);

            if (_AudioSource == null) _AudioSource = GetComponent<AudioSource>();
            _AudioSource.clip = clip;

            _Callback = callback;
            // Resetting these flags re-arms both click paths on a reused instance.
            _Validated = false;
            _StartPos = null;
            _CanClick = true;
        }

        /// <summary>
        /// Sets up a plain button. Both tints are the normal colour, so the "correct" colour change
        /// leaves the colour as it is.
        /// </summary>
        public void SetData(string btText, Sprite backSprite, Color tintNormal, GameTextAttributes textAttributes, float minWidth, AudioClip clip, QuizCallbackToggle callback)
        {
            if (_AnswerElement == null)
            {
                _AnswerElement = GetComponent<LayoutElement>();
                _AnswerElement.minWidth = minWidth;
            }
            _Callback = null;
            BackImage.sprite = backSprite;
            _TintCorrect = tintNormal;
            _TintNormal = tintNormal;
            BackImage.color = _TintNormal;

            AnswerText.text = btText;
            // Marking the answer valid sends clicks down the correct-answer path: one click, a
            // scale pop and the callback.
            _Answer = new QuizAnswer() { IsValid = true };

            textAttributes.SetAttributes(AnswerText);

            if (_AudioSource == null) _AudioSource = GetComponent<AudioSource>();
            _AudioSource.clip = clip;

            _Callback = callback;
            _Validated = false;
            _StartPos = null;
            _CanClick = true;

        }

        /// <summary>
        /// Fades the background and the text to the given alpha. A fade to exactly 0 also switches
        /// off the rotating effect and the correct mark, which otherwise stay active after a
        /// correct click.
        /// </summary>
        public void Fade(float fade, float duration)
        {
            BackImage.DOFade(fade, duration);
            AnswerText.DOFade(fade, duration);

            if (fade == 0)
            {
                if (CorrectAnswerRotatingParticleSystem != null)
                {
                    CorrectAnswerRotatingParticleSystem.gameObject.SetActive(false);
                }

                if (CorrectAnswerImage != null)
                {
                    CorrectAnswerImage.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Shrinks the answer to half size and fades it out over 0.3 s. It is used on the siblings
        /// of a correct answer.
        /// </summary>
        public void Hide()
        {
            BackImage.transform.DOScale(0.5f, 0.3f);
            AnswerText.transform.DOScale(0.5f, 0.3f);
            BackImage.DOFade(0.0f, 0.3f);
            AnswerText.DOFade(0.0f, 0.3f);
        }

        public void OnClick()
        {
            if (_Answer.IsValid)
            {
                // Only the first click on a correct answer is handled. Later clicks return at
                // once.
                if (_Validated) return;
                _Validated = true;

                _AudioSource.Play();

                BackImage.DOColor(_TintCorrect, 0.6f);
                transform.DOScale(1.3f, 0.4f).SetEase(Ease.OutBack);
                HideOtherAnswers();

                if (ShowCorrectEffect && CorrectAnswerOneShotParticleSystem != null)
                {
                    CorrectAnswerOneShotParticleSystem.Play();
                }

                if (ShowCorrectEffect && CorrectAnswerRotatingParticleSystem != null)
                {
                    CorrectAnswerRotatingParticleSystem.gameObject.SetActive(true);
                    CorrectAnswerRotatingParticleSystem.Play();
                    // Rotates 180 degrees per second. Incremental looping with -1 keeps adding to
                    // the angle, so the rotation continues until the object is switched off.
                    CorrectAnswerRotatingParticleSystem.transform.DORotate(new Vector3(0, 0, 180f), 1f, RotateMode.Fast).SetLoops(-1, LoopType.Incremental);
                }

                if (ShowCorrectEffect && CorrectAnswerImage != null)
                {
                    CorrectAnswerImage.gameObject.SetActive(true);
                    CorrectAnswerImage.transform.localScale = Vector3.zero;
                    CorrectAnswerImage.transform.DOScale(1f, 0.4f).SetEase(Ease.OutBack);
                }


                // The callback gets the same QuizAnswer that SetData stored, for example the
                // IsValid=true instance made for a plain button.
                if (_Callback != null) _Callback(_Answer);
            }
            else
            {
                // A wrong answer reacts once. _CanClick stays false until the next SetData.
                if (!_CanClick) return;
                // The start position is kept only the first time. This reads _Rect, which is only
                // set in OnSpawn.
                if (_StartPos == null) _StartPos = _Rect.anchoredPosition;
                _CanClick = false;

                _AudioSource.Play();

                if (WrongAnswerParticleSystem != null)
                {
                    WrongAnswerParticleSystem.Play();
                }

                if (WrongAnswerImage != null)
                {
                    WrongAnswerImage.gameObject.SetActive(true);
                    WrongAnswerImage.transform.localScale = Vector3.zero;
                    WrongAnswerImage.transform.DOScale(1f, 0.4f).SetEase(Ease.OutBack);
                    // Two tweens on the same transform: the mark pops in over 0.4 s, and the
                    // second tween waits 1.5 s before shrinking it back to zero.
                    WrongAnswerImage.transform.DOScale(0f, 0.4f).SetEase(Ease.InBack).SetDelay(1.5f);
                }

                Handheld.Vibrate();

                BackImage.transform.DOScale(0.5f, 0.3f).SetEase(Ease.OutQuad);
                AnswerText.transform.DOScale(0.5f, 0.3f).SetEase(Ease.OutQuad);
                BackImage.DOFade(0.0f, 0.3f).SetEase(Ease.OutQuad);
                AnswerText.DOFade(0.0f, 0.3f).SetEase(Ease.OutQuad);


                if (_Callback != null) _Callback(_Answer);
            }
        }

        /// <summary>
        /// Hides every sibling under the same parent that has a QuizAnswerControl, skipping this
        /// object by its sibling index.
        /// </summary>
        private void HideOtherAnswers()
        {
            int count = transform.parent.childCount;
            int who = transform.GetSiblingIndex();
            for (int i = 0; i < count; i++)
            {
                if (i == who) continue;
                var qc = transform.parent.GetChild(i).GetComponent<QuizAnswerControl>();
                if (qc != null)
                {
                    qc.Hide();
                }
            }
        }

        public void ToggleActive(bool isActive)
        {
            this.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Centres the button and restores its scale when it leaves the pool. The 1.3 pop from a
        /// correct click is undone here.
        /// </summary>
        public void OnSpawn()
        {
            if (_Rect == null) _Rect = GetComponent<RectTransform>();
            _Rect.localPosition = Vector3.zero;
            _Rect.localScale = Vector3.one;
        }

        /// <summary>
        /// Restores the scale and full alpha that Hide, the wrong-answer fade or Fade may have
        /// changed, and switches off both result marks.
        /// </summary>
        public void OnDespawn()
        {
            BackImage.transform.localScale = Vector3.one;
            Color tempCol = BackImage.color;
            tempCol.a = 1.0f;
            BackImage.color = tempCol;

            AnswerText.transform.localScale = Vector3.one;
            tempCol = AnswerText.color;
            tempCol.a = 1.0f;
            AnswerText.color = tempCol;

            if (CorrectAnswerImage != null)
            {
                CorrectAnswerImage.gameObject.SetActive(false);
            }

            if (WrongAnswerImage != null)
            {
                WrongAnswerImage.gameObject.SetActive(false);
            }
        }
    }
}

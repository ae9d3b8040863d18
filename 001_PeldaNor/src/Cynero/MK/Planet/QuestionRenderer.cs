/*
 * Presents planet quiz questions and handles correct answers. When a state-change event puts both
 * the UI and game state into Question, it picks a question for the current segment's continent and
 * stores it as CurrentQuestion. Two seconds later it reveals the panel, sets the image from a
 * local flag sprite or polls until a remote sprite loads, types the text with DOTween, and then
 * reveals the answers. A correct-answer event hides invalid answers, counts toward a reward given
 * every five correct answers, shows a success panel, and dispatches a return to the planet after
 * 4.7 s. m_WaitingForImage and m_WaitForImageRoutine let a new question or a hide cancel a pending
 * image poll.
 */
using Cynero.Utilities;
using DG.Tweening;
using FluxUnity;
using MKExternal;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Cynero.MK.Planet
{
    public class QuestionRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private GameObject m_ImageContainer = default;

        [SerializeField]
        private GameObject _QuestionCorrectPanel = default;

        [SerializeField]
        private Image m_ImagePlaceholder = default;

        [SerializeField]
        private GameObject _AditionalInfoImagePrefab = default;

        [SerializeField]
        private Image _AditionalInfoImagePlaceHolder = default;

        [SerializeField]
        private TextMeshProUGUI _QuestionText = default;

        [SerializeField]
        private TextMeshProUGUI _QuestionShadow = default;

        [SerializeField]
        private AnswerRenderer[] m_Answers = default;

        [SerializeField]
        private Animator m_Animator = default;

        [SerializeField]
        private PlanetFlagLoader m_FlagLoader = default;

        [SerializeField]
        private AudioClip m_QuestionAppear = default;

        private IEnumerator m_MascotSleepCourotine;
        /// <summary>
        /// Correct answers counted on this component across questions. The count resets to 0 each
        /// time it reaches 5.
        /// </summary>
        private int _CorrectAnswersCount; 

        /// <summary>
        /// Becomes true at the end of ShowQuestion, before the text finishes typing, and false in
        /// HideQuestionInTime.
        /// </summary>
        public bool ShowingQuestion { get; private set; }

        private const string ANIM_SHOW = "Question";
        private const int MAX_TIME = 10;
        private const float MAX_CHARS = 256f;
        private QuestionData m_Data;

        private PlanetStore _Store;
        private bool _Unregistered;

        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                _Unregistered = true;

                if (_Store != null)
                {
                    _Store.UnregisterObserver(this);
                }
            }
        }

        private void Start()
        {
            _Store = FluxBaseMonoBehaviourStore<PlanetStore>.Instance;
            _Store.RegisterObserver(this);
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is PlanetChangeStateEvt)
            {
                if (_Store.CurrentUiState == PlanetUIState.Question && _Store.CurrentGameState == PlanetGameState.Question)
                {
                    _Store.CurrentQuestion = QuestionManager.GetQuestion(_Store.GetSegmentData(_Store.Database.CurrentWp).Continent);
                    TriggerShowQuestion(2f, _Store.CurrentQuestion);
                }
            }
            else if (refreshEvent is PlanetChooseAnswerEvt)
            {
                // Only correct answers are handled here; an incorrect answer changes nothing in
                // this renderer.
                if (((PlanetChooseAnswerEvt)refreshEvent).IsCorrect)
                {
                    foreach (var item in m_Answers)
                    {
                        // Answers whose m_Answer is not valid are hidden, leaving the correct one
                        // visible.
                        if (!item.m_Answer.IsValid)
                        {
                            item.HideAnswer();
                        }
                    }

                    _CorrectAnswersCount++;
                    if (_CorrectAnswersCount >= 5)
                    {
                        Debug.LogError("Added one star to player cause he did 5 correct answers");

                        // Opens the avatar in landscape. WaitToAddStarsAnim adds the star 2 s
                        // later, and its callback closes and unloads the avatar.
                        MKExternalInterface.Instance.OpenAvatar(() =>
                        {
                            Debug.LogError($"Showing avatar");
                        }, this, "UI", ScreenOrientation.Landscape);

                        StartCoroutine(WaitToAddStarsAnim());

                        _CorrectAnswersCount = 0;
                    }

                    StartCoroutine(ShowCorrectAnswerEffect());

                    // The 4.7 s delay outlasts the success panel's 2.5 s plus 2.15 s = 4.65 s, so
                    // the panel is gone before the state changes back to Planet.
                    HideQuestion(4.7f, () =>
                    {
                        FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetChangeStateAct
                        {
                            NewState = PlanetUIState.Planet,
                            NewGameState = PlanetGameState.None,
                        });
                    });

                    // Runs right away, because HideQuestion only schedules its work.
                    QuestionManager.RegisterAnsweredQuestion(_Store.CurrentQuestion);
                    // Integer division with an exact match: 11 route segments give 5, so the event
                    // fires only when the answered total is exactly 5.
                    if (_Store.Database.TotalAnsweredQuestions == _Store.PlanetSaveData.PlanetRoute.Count / 2)
                    {
                        MKExternalInterface.Instance.TrackAnalyticsEvent("Planet", "Finished Half Game", string.Empty, null);
                    }
                }
            }
        }

        private IEnumerator WaitToAddStarsAnim()
        {
            yield return new WaitForSeconds(2f);
            // Adds one star, passing Vector3.zero as the position.
            MKExternalInterface.Instance.AddStarsAvatar(1, Vector3.zero, "Planet 5 Correct Answers Reward", this, () =>
            {
                MKExternalInterface.Instance.CloseAndUnloadAvatar();
            });
        }

        public void TriggerShowQuestion(float time, QuestionData data)
        {
            // Stops a remote image poll left from the previous question, so that it cannot write
            // its sprite over the new question.
            if (m_WaitingForImage)
            {
                StopCoroutine(m_WaitForImageRoutine);
                m_WaitingForImage = false;
            }

            m_Data = data;
            m_Animator.SetBool("Answers", false);

            // The chained assignment clears both the main and shadow text.
            _QuestionText.text = _QuestionShadow.text = string.Empty;

            m_ImageContainer.SetActive(false);
            m_ImagePlaceholder.sprite = null;
            _AditionalInfoImagePrefab.SetActive(false);

            // A remote image is polled in parallel with ShowQuestion's delay. Local images are set
            // inside ShowQuestion itself.
            if (data.Remote)
            {
                m_WaitForImageRoutine = StartCoroutine(WaitForImage());
            }
            StartCoroutine(ShowQuestion(time));
        }

        public void HideQuestion(float time = 0f, UnityAction callback = null)
        {
            StartCoroutine(HideQuestionInTime(time, callback));
        }

        private IEnumerator HideQuestionInTime(float time, UnityAction callback = null)
        {
            yield return new WaitForSeconds(time);
            m_Animator.SetBool(ANIM_SHOW, false);

            // Stopping the poll here keeps a late remote sprite from re-enabling the image
            // container after the panel hides.
            if (m_WaitingForImage)
            {
                StopCoroutine(m_WaitForImageRoutine);
                m_WaitingForImage = false;
            }
            ShowingQuestion = false;
            callback?.Invoke();
        }

        private IEnumerator ShowCorrectAnswerEffect()
        {
            yield return new WaitForSeconds(2.5f);
            _QuestionCorrectPanel.gameObject.SetActive(true);
            yield return new WaitForSeconds(2.15f);
            _QuestionCorrectPanel.gameObject.SetActive(false);
        }

        private IEnumerator ShowQuestion(float time)
        {
            yield return new WaitForSeconds(time);
            // Info text is dispatched only when the question has an Info object.
            if (m_Data.Info != null)
            {
                FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetShowQuestionInfoAct() { InfoText = m_Data.Info.Info });
            }

            m_Animator.SetBool(ANIM_SHOW, true);
            FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetMascotAct { MascotState = PlanetMascotState.Talk });

            if (!m_Data.Remote)
            {
                // Local images are resolved in the same frame through the flag loader, using the
                // question's Image string.
                Sprite sprite = m_FlagLoader.GetFlagLocalSprite(m_Data.Question.Image);

                m_ImageContainer.SetActive(true);
                m_ImagePlaceholder.sprite = sprite;
                _AditionalInfoImagePrefab.SetActive(true);
                _AditionalInfoImagePlaceHolder.sprite = sprite;
            }
            foreach (var item in m_Answers)
            {
                item.ClearText();
            }
            // The full text is assigned for one frame and then cleared before typing starts.
            _QuestionText.text = _QuestionShadow.text = m_Data.Question.Text;
            yield return new WaitForEndOfFrame();

            _QuestionText.text = _QuestionShadow.text = string.Empty;
            // Duration grows with text length at 10 s per 256 characters. Length * MAX_TIME is an
            // integer product and the float divisor makes the result fractional, so a 64-character
            // question takes 640 / 256 = 2.5 s.
            float timeToShow = m_Data.Question.Text.Length * MAX_TIME / MAX_CHARS;
            // Typing starts after 1.15 s. Only the main text's completion raises the Answers flag,
            // silences the mascot, and fills the answer texts 1.15 s later.
            DOTween.Sequence().AppendInterval(1.15f).AppendCallback(() =>
            {
                _QuestionText.DOText(m_Data.Question.Text, timeToShow).OnComplete(() =>
                {
                    m_Animator.SetBool("Answers", true);
                    FluxDispatcher<PlanetDispatcher>.Instance.Dispatch(new PlanetMascotAct { MascotState = PlanetMascotState.Shut });

                    StartCoroutine(ShowAnswersTextInTime(1.15f));
                });
                _QuestionShadow.DOText(m_Data.Question.Text, timeToShow);
            }).Play();

            var answers = m_Data.Question.Answers;
            // Answer slots with non-empty text are activated. m_Answers must have at least as many
            // slots as the question has answers, or the indexing throws.
            for (int i = 0; i < answers.Count; i++)
            {
                m_Answers[i].gameObject.SetActive(string.IsNullOrEmpty(answers[i].Text) ? false : true);
            }

            FluxBaseMonoBehaviourStore<PlanetStore>.Instance.PlayAudioEffect(m_QuestionAppear, 1f);

            ShowingQuestion = true;
        }

        private bool m_WaitingForImage;
        private Coroutine m_WaitForImageRoutine;
        /// <summary>
        /// Polls every 0.05 s until the sprite is non-null, with no time limit. Only
        /// TriggerShowQuestion or HideQuestionInTime stop it early.
        /// </summary>
        private IEnumerator WaitForImage()
        {
            m_WaitingForImage = true;
            string image = m_Data.Question.Image;
            Sprite sprite = PlanetFlagLoader.GetImageSprite(image);

            m_ImageContainer.SetActive(false);
            m_ImagePlaceholder.sprite = null;
            _AditionalInfoImagePrefab.SetActive(false);

            while (sprite == null)
            {
                yield return new WaitForSeconds(0.05f);
                sprite = PlanetFlagLoader.GetImageSprite(image);
            }
            m_ImageContainer.SetActive(true);
            m_ImagePlaceholder.sprite = sprite;
            _AditionalInfoImagePrefab.SetActive(true);
            _AditionalInfoImagePlaceHolder.sprite = sprite;
            m_WaitingForImage = false;
        }

        private IEnumerator ShowAnswersTextInTime(float time)
        {
            yield return new WaitForSeconds(time);

            var answers = m_Data.Question.Answers;
            for (int i = 0; i < answers.Count; i++)
            {
                // Answers with empty text are skipped, matching the slots that ShowQuestion left
                // inactive.
                if (!string.IsNullOrEmpty(answers[i].Text))
                {
                    m_Answers[i].SetupAnswer(answers[i]);
                }
            }
        }
    }
}

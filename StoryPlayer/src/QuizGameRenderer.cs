/*
 * Draws the quiz UI and turns store events into animated transitions. On Start it registers as an
 * observer of QuizGameStore. If assets are already loaded it applies the layout at once; otherwise
 * Refresh does so on QuizAssetsLoaded. Each question change slides the question panel out and back
 * in, while InitQuiz swaps the answer controls drawn from a pool. Answer clicks come back through
 * OnQuizAnswserToggle, which dispatches correct or wrong actions and asks the store for the next
 * question once every valid answer is picked. m_BlockPanel is active while a transition runs and
 * after the game ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using FluxUnity;
using DG.Tweening;

namespace StoryPlayer
{
    public class QuizGameRenderer : FluxBaseRenderer
    {
        [SerializeField] private Image m_BackgroundImage;
        [SerializeField] private QuizAnswerControl m_ItemPrefab;
        [SerializeField] private Transform m_AnswerPanel;
        [SerializeField] private StoryPlayerUIText m_QuizTitle;
        [SerializeField] private StoryPlayerUIText m_QuizDescription;
        [SerializeField] private Image m_DescPanelImage;
        [SerializeField] private GameObject m_BlockPanel;
        [SerializeField] private LayoutElement m_QuestionElement;
        [SerializeField] private LayoutElement m_AnswerElement;
        [SerializeField] private Transform m_Recycler;
        
        private QuizGameStore m_QuizStore;
        /// <summary>
        /// Guards OnDestroy so the store is unregistered at most once.
        /// </summary>
        private bool m_Unregistered;
        private AudioSource m_AudioSource;
        /// <summary>
        /// For each answer of the current question, whether it has been picked. InitQuiz clears and
        /// refills it.
        /// </summary>
        private Dictionary<QuizAnswer, bool> m_AnswerStateList;
        /// <summary>
        /// Controls spawned from the Items pool for the current question. They are despawned before
        /// new ones are spawned.
        /// </summary>
        private List<QuizAnswerControl> m_ControlList;
        private const string POOL_ITEMS = "Items";

        /// <summary>
        /// True when the display language is Arabic or Hebrew. The value is passed to the text
        /// elements and the answer controls.
        /// </summary>
        private bool IsRTL()
        {
            return StoryPlayContext.Current.CurrentDisplayLanguage == StoryLanguage.Arabic || StoryPlayContext.Current.CurrentDisplayLanguage == StoryLanguage.Hebrew;
        }

        private void Start()
        {
            m_QuizStore = QuizGameStore.Instance;
            m_QuizStore.RegisterObserver(this);

            m_AudioSource = GetComponent<AudioSource>();

            m_AnswerStateList = new Dictionary<QuizAnswer, bool>();
            m_ControlList = new List<QuizAnswerControl>();

            m_QuizTitle.IsRTL = IsRTL();
            m_QuizDescription.IsRTL = IsRTL();

            // If the store is already at or past AssetsLoaded, its QuizAssetsLoaded event may have
            // been emitted before this registration, so the layout is applied here instead.
            if (m_QuizStore.GameState >= MiniGameState.AssetsLoaded)
                OnAssetsLoaded();
        }

        /// <summary>
        /// Rebuilds the answer area for Quiz[CurrentQuiz]. It despawns the old controls and
        /// shuffles a copy of the answers. It creates the pool on first use, sized to this
        /// question's answer count. It then spawns one control per answer with a staggered pop-in,
        /// and finally sets the title and question text.
        /// </summary>
        private void InitQuiz()
        {
            m_AnswerStateList.Clear();

            if (m_ControlList.Count > 0)
            {
                for (int j = 0; j < m_ControlList.Count; j++)
                    PoolingSystem.PoolManager.Pools[POOL_ITEMS].Despawn(m_ControlList[j]);

                m_ControlList.Clear();
            }

            // Copies the list so Shuffle does not reorder the question's stored answers.
            var answerList = new List<QuizAnswer>(m_QuizStore.Quiz[m_QuizStore.CurrentQuiz].AnswerList);

            // Reseeds Unity's global random state from the clock before shuffling.
            UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
            Shuffle(answerList);

            if (!PoolingSystem.PoolManager.ContainsPool(POOL_ITEMS))
                PoolingSystem.PoolManager.CreatePool(POOL_ITEMS, m_ItemPrefab, count: answerList.Count, recycle: false, parent: m_Recycler);

            for (int i = 0; i < answerList.Count; i++)
            {
                var control = PoolingSystem.PoolManager.Pools[POOL_ITEMS].Spawn<QuizAnswerControl>(m_ItemPrefab);
                // Staggers the pop-ins by 0.1 s: the first answer starts at 0.2 s and the third at
                // 0.4 s.
                control.GetComponent<PopInAnimation>().Delay = 0.2f + i * 0.1f;

                control.transform.SetParent(m_AnswerPanel, false);

                // Each control gets the clip that matches whether its answer is correct.
                var audio = answerList[i].IsValid ? m_QuizStore.CorrectAnswerClip : m_QuizStore.WrongAnswerClip;

                control.ShowCorrectEffect = true;

                control.SetData(answerList[i], m_QuizStore.AnswerBackImage, m_QuizStore.AnswerCorrectTint, m_QuizStore.AnswerWrongTint,
                m_QuizStore.AnswerNormalTint, m_QuizStore.AnswerAttributes, audio, m_QuizStore.AnswerMinWidth, OnQuizAnswserToggle, IsRTL());

                m_ControlList.Add(control);
                // Keys are the QuizAnswer references, so the same object appearing twice in the
                // list would make Add throw.
                m_AnswerStateList.Add(answerList[i], false);
            }

            m_QuizTitle.text = m_QuizStore.QuizTitle;
            m_QuizDescription.text = m_QuizStore.Quiz[m_QuizStore.CurrentQuiz].QuizText;

            m_QuizStore.TitleAttributes.SetAttributes(m_QuizTitle);
            m_QuizStore.QuestionAttributes.SetAttributes(m_QuizDescription);
        }

        /// <summary>
        /// Applies the store's layout settings, then runs the first transition with no wait. That
        /// transition calls InitQuiz to show question 0.
        /// </summary>
        private void OnAssetsLoaded()
        {
            if (m_QuizStore.QuestionBackImage != null)
            {
                m_DescPanelImage.sprite = m_QuizStore.QuestionBackImage;
                // A sprite with a border is drawn nine-sliced so the panel can stretch; a zero
                // border means a simple image.
                m_DescPanelImage.type = (m_QuizStore.QuestionBackImage.border == Vector4.zero ? Image.Type.Simple : Image.Type.Sliced);
            }
            else
                m_DescPanelImage.enabled = false;

            m_QuestionElement.minHeight = m_QuizStore.QuestionPanelMinHeight;
            m_AnswerElement.minHeight = m_QuizStore.AnswerPanelMinHeight;

            var hz = m_AnswerElement.gameObject.GetComponent<HorizontalLayoutGroup>();
            hz.padding = new RectOffset(m_QuizStore.AnswerPanelPadding, m_QuizStore.AnswerPanelPadding, m_QuizStore.AnswerPanelPadding, m_QuizStore.AnswerPanelPadding);

            StartCoroutine(TransitionAnimation(0, m_QuizStore.FadeDelay));
        }

        /// <summary>
        /// Routes store events. Assets loaded applies the layout and shows the first question. Item
        /// changed transitions to the new question. Game ended plays the victory clip and leaves
        /// the block panel on. Extra info shows the question's ExtraInfo text. Other events, such
        /// as QuizGameStarted, are ignored.
        /// </summary>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is QuizAssetsLoaded)
            {
                OnAssetsLoaded();
            }
            else
                if (refreshEvent is QuizItemChanged)
            {
                StartCoroutine(TransitionAnimation(m_QuizStore.TransitionDelay, m_QuizStore.FadeDelay));
            }
            else
                    if (refreshEvent is QuizGameEnded)
            {
                PlayClip(m_QuizStore.VictoryClip);
                m_BlockPanel.SetActive(true);
            }
            else
                        if (refreshEvent is QuizShowExtraInfo)
            {
                StartCoroutine(TransitionExtraAnimation(m_QuizStore.TransitionDelay, m_QuizStore.FadeDelay));
            }
        }

        /// <summary>
        /// After transitionDelay, fades out the answers and question text, despawns the answers,
        /// fades ExtraInfo in as the question text, deactivates the block panel, waits 3 s and
        /// dispatches QUIZ_NEXT_QUESTION. Because the store has set _IsActiveExtra, that dispatch
        /// advances to the next question. A TransitionDelay of 1 and a FadeDelay of 0.5 give 1 +
        /// 0.5 + 0.5 + 3 = 5 s from event to dispatch.
        /// </summary>
        private IEnumerator TransitionExtraAnimation(float transitionDelay, float fadeDelay)
        {
            m_BlockPanel.SetActive(true);

            yield return new WaitForSeconds(transitionDelay);

            if (m_ControlList.Count > 0)
            {
                for (int i = 0; i < m_ControlList.Count; i++)
                    m_ControlList[i].Fade(0, fadeDelay);

                m_QuizDescription.DOFade(0, fadeDelay);

                yield return new WaitForSeconds(fadeDelay);
            }

            if (m_ControlList.Count > 0)
            {
                for (int j = 0; j < m_ControlList.Count; j++)
                    PoolingSystem.PoolManager.Pools[POOL_ITEMS].Despawn(m_ControlList[j]);

                m_ControlList.Clear();
            }

            m_QuizDescription.text = m_QuizStore.Quiz[m_QuizStore.CurrentQuiz].ExtraInfo;

            m_QuizDescription.DOFade(1, fadeDelay);

            yield return new WaitForSeconds(fadeDelay);

            m_BlockPanel.SetActive(false);

            var extraInfoDelay = 3f;

            yield return new WaitForSeconds(extraInfoDelay);

            FluxDispatcher<SPDispatcher>.Instance.Dispatch(new QUIZ_NEXT_QUESTION());
        }

        /// <summary>
        /// Slides the question text and panel image to x = -2000 while the answers fade out, then
        /// rebuilds the question with InitQuiz. It then jumps both to x = 2000 and slides them back
        /// to their saved x while the new answers fade in.
        /// </summary>
        private IEnumerator TransitionAnimation(float transitionDelay, float fadeDelay)
        {
            m_BlockPanel.SetActive(true);

            yield return new WaitForSeconds(transitionDelay);


            // Saved before tweening so the slide-in can return to the original positions.
            var quizDescriptionOriginalPosition = m_QuizDescription.rectTransform.anchoredPosition;
            var quizImageOriginalPosition = m_DescPanelImage.rectTransform.anchoredPosition;

            if (m_ControlList.Count > 0)
            {
                for (int i = 0; i < m_ControlList.Count; i++)
                    m_ControlList[i].Fade(0, fadeDelay);
            }

            m_QuizDescription.rectTransform.DOAnchorPosX(-2000, fadeDelay);
            m_DescPanelImage.rectTransform.DOAnchorPosX(-2000, fadeDelay);

            yield return new WaitForSeconds(fadeDelay);

            // Runs after the slide-out has finished, so the text changes happen off screen.
            InitQuiz();

            if (m_ControlList.Count > 0)
            {
                for (int i = 0; i < m_ControlList.Count; i++)
                    m_ControlList[i].Fade(1, fadeDelay);
            }

            m_QuizDescription.rectTransform.anchoredPosition = new Vector2(2000, m_QuizDescription.rectTransform.anchoredPosition.y);
            m_DescPanelImage.rectTransform.anchoredPosition = new Vector2(2000, m_DescPanelImage.rectTransform.anchoredPosition.y);

            m_QuizDescription.rectTransform.DOAnchorPosX(quizDescriptionOriginalPosition.x, fadeDelay);
            m_DescPanelImage.rectTransform.DOAnchorPosX(quizImageOriginalPosition.x, fadeDelay);

            yield return new WaitForSeconds(fadeDelay);

            m_BlockPanel.SetActive(false);
        }

        /// <summary>
        /// Ignores answers that are not in the current question. A valid answer dispatches
        /// QUIZ_CORRECT_ANSWER and is marked picked. Once every entry's flag equals its IsValid,
        /// meaning all valid answers are chosen, it moves on after 1 s. A wrong answer only
        /// dispatches QUIZ_WRONG_ANSWER, so a question with two valid answers needs both clicked.
        /// </summary>
        private void OnQuizAnswserToggle(QuizAnswer answer)
        {
            if (m_AnswerStateList.ContainsKey(answer))
            {
                if (answer.IsValid)
                {
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(new QUIZ_CORRECT_ANSWER());

                    m_AnswerStateList[answer] = true;

                    foreach (var element in m_AnswerStateList)
                    {
                        if (element.Key.IsValid != element.Value)
                            return;
                    }

                    StartCoroutine(NextQuestion(1));
                }
                else
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(new QUIZ_WRONG_ANSWER());
            }
        }

        /// <summary>
        /// Activates the block panel, waits delay seconds, then asks the store for the next
        /// question; the store may show extra info first.
        /// </summary>
        private IEnumerator NextQuestion(float delay)
        {
            m_BlockPanel.SetActive(true);

            yield return new WaitForSeconds(delay);

            FluxDispatcher<SPDispatcher>.Instance.Dispatch(new QUIZ_NEXT_QUESTION());
        }

        private void PlayClip(AudioClip clip)
        {
            if (clip == null)
                return;
            m_AudioSource.clip = clip;
            m_AudioSource.Play();
        }

        /// <summary>
        /// Unregisters from the store so it stops notifying this renderer once it is destroyed.
        /// </summary>
        void OnDestroy()
        {
            if (!m_Unregistered)
            {
                m_Unregistered = true;

                if (m_QuizStore != null)
                    m_QuizStore.UnregisterObserver(this);
            }
        }

        /// <summary>
        /// Randomize the list.
        /// </summary>
        /// <typeparam name="T">The type of the list to randomize.</typeparam>
        /// <param name="list">The list to randomize.</param>
        private void Shuffle<T>(List<T> list)
        {
            // Fisher–Yates shuffle: position i swaps with a random index from i to Count-1, since
            // the integer Range excludes its maximum. Every order is equally likely.
            for (int i = 0; i < list.Count; i++)
            {
                int rnd = UnityEngine.Random.Range(i, list.Count);

                T tempGO = list[i];
                list[i] = list[rnd];
                list[rnd] = tempGO;
            }
        }
    }
}

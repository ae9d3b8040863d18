/*
 * Renders one page of the quiz scroller. SetData starts the LateSetData coroutine, which sets up
 * the page by linkInfo.type. Type 0 shows the video panel and stores the link; type 1 shows only a
 * background image; type 2 shows a question with option buttons; type 3 shows a start button that
 * advances; type 4 shows a button that exits. Pressing options calls CorrectAnswer. Once every
 * valid option has been pressed, scrolling is locked for two seconds and the page advances through
 * QuizScrollerHandler.NextQuestion. ClearData resets the cell when the scroller hides it. Titles
 * come from PlanetStore.Instance.DetailInfo.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using Flux;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class QuizCellView : EnhancedScrollerCellView
    {
        /// <summary>
        /// Found in Start. CorrectAnswer and WaitNextQuestion use it, so it must be present before
        /// any option is pressed.
        /// </summary>
        private EnhancedScroller m_EnhancedScroller;

        public RawImage BackgroundImage;

        public Text Title;
        public Text Description;
        public Text Question;

        public Button StartQuiz;
        public Button NextQuestion;

        /// <summary>
        /// Type 2 pages wire buttons 0 to 2 directly, and CorrectAnswer checks only those three.
        /// linkInfo.answers needs at least as many entries as this list has buttons.
        /// </summary>
        public List<QuizButtonHandler> OptionButtonList;

        public GameObject DescBack;
        public GameObject QuestionBack;

        public Sprite CorrectAnswerSprite;
        public Sprite AnswerSprite;

        public GameObject VideoPanel;

        private RectTransform m_BackImageRT;

        /// <summary>
        /// Set by type 0 pages and read by PlayVideo.
        /// </summary>
        private string m_VideoLink;

        void Start()
        {
            // Expects the cell to sit two levels below the EnhancedScroller. If it does not, an
            // error is only logged.
            m_EnhancedScroller = this.transform.parent.parent.gameObject.GetComponent<EnhancedScroller>();
            if (m_EnhancedScroller == null)
            {
                this.LogError("m_EnhancedScroller is null");
            }


            if (DeviceUtils.IsRTL)
            {
                Description.rectTransform.localScale = new Vector2(1.4f, 1.4f);
            }

        }

        /// <summary>
        /// Cell views are reused across pages, so each case sets the visibility of the panels it
        /// touches. The coroutine lets type 3 wait for the end of the frame partway through.
        /// </summary>
        public void SetData(LinkInfo linkInfo, QuizScrollerHandler sHandler, int dataIndex)
        {
            StartCoroutine(LateSetData(linkInfo, sHandler, dataIndex));
        }

        public IEnumerator LateSetData(LinkInfo linkInfo, QuizScrollerHandler sHandler, int dataIndex)
        {
            switch (linkInfo.type)
            {
                // No background is loaded for a video page, so the cell keeps its current texture.
                case 0:
                    Title.gameObject.SetActive(false);
                    DescBack.SetActive(false);
                    StartQuiz.gameObject.SetActive(false);

                    foreach (var item in OptionButtonList)
                    {
                        item.Button.gameObject.SetActive(false);
                    }

                    NextQuestion.gameObject.SetActive(false);
                    QuestionBack.SetActive(false);
                    VideoPanel.SetActive(true);
                    m_VideoLink = linkInfo.link;

                    break;
                case 1:
                    VideoPanel.SetActive(false);
                    Title.gameObject.SetActive(false);
                    DescBack.SetActive(false);
                    StartQuiz.gameObject.SetActive(false);

                    foreach (var item in OptionButtonList)
                    {
                        item.Button.gameObject.SetActive(false);
                    }

                    NextQuestion.gameObject.SetActive(false);
                    QuestionBack.SetActive(false);

                    ImageHelper.LoadImage(BackgroundImage.gameObject, linkInfo.link, null,
                        SetTexture,
                        () => { });
                    break;
                // Question page. The option buttons are shown or hidden through
                // QuizButtonHandler.Reset with the answer at the same position.
                case 2:
                    VideoPanel.SetActive(false);
                    StartQuiz.gameObject.SetActive(false);
                    NextQuestion.gameObject.SetActive(false);
                    DescBack.SetActive(false);
                    Title.gameObject.SetActive(true);
                    QuestionBack.SetActive(true);
                    Title.SetText(PlanetStore.Instance.DetailInfo.title);
                    Question.SetText(linkInfo.text);
                    var positionCounter = 0;
                    foreach (var item in OptionButtonList)
                    {
                        item.Reset(linkInfo.answers[positionCounter]);
                        positionCounter++;
                    }

                    // Old listeners are removed first because a reused cell would otherwise stack
                    // handlers from earlier pages. Each new listener captures its fixed button
                    // index and this page's dataIndex.
                    OptionButtonList[0].Button.onClick.RemoveAllListeners();
                    OptionButtonList[1].Button.onClick.RemoveAllListeners();
                    OptionButtonList[2].Button.onClick.RemoveAllListeners();
                    OptionButtonList[0].Button.onClick.AddListener(() => CorrectAnswer(sHandler, 0, dataIndex));
                    OptionButtonList[1].Button.onClick.AddListener(() => CorrectAnswer(sHandler, 1, dataIndex));
                    OptionButtonList[2].Button.onClick.AddListener(() => CorrectAnswer(sHandler, 2, dataIndex));

                    NextQuestion.transform.GetChild(0).GetComponent<Text>()
                        .SetText(linkInfo.action_text);

                    ImageHelper.LoadImage(BackgroundImage.gameObject, linkInfo.link, null,
                        SetTexture,
                        () => { });
                    break;
                // Start page. StartQuiz asks the handler to append and jump to page dataIndex + 1.
                case 3:
                  
                    VideoPanel.SetActive(false);
                    foreach (var item in OptionButtonList)
                    {
                        item.Button.gameObject.SetActive(false);
                    }

                    NextQuestion.gameObject.SetActive(false);
                    QuestionBack.SetActive(false);
                    Title.gameObject.SetActive(true);
                    DescBack.SetActive(true);
                    StartQuiz.gameObject.SetActive(true);
                    StartQuiz.onClick.RemoveAllListeners();
                    StartQuiz.onClick.AddListener(() => sHandler.NextQuestion(dataIndex));
                    StartQuiz.transform.GetChild(0).GetComponent<Text>()
                        .SetText(linkInfo.action_text);
                    Title.SetText(PlanetStore.Instance.DetailInfo.title);
                    // Title, button label and button wiring are applied before the frame ends. The
                    // description, fade trigger and background load run after it.
                    yield return new WaitForEndOfFrame();
                    TextHelper.SetText(Description, linkInfo.text);
                    StartQuiz.GetComponent<Animator>().SetTrigger("trgFade");
                    ImageHelper.LoadImage(BackgroundImage.gameObject, linkInfo.link, null,
                        SetTexture,
                        () => { });

                    break;
                // Final page. The button leaves the quiz through ExitQuiz. The description is set
                // directly, without the end-of-frame wait.
                case 4:
                   

                    foreach (var item in OptionButtonList)
                    {
                        item.Button.gameObject.SetActive(false);
                    }

                    NextQuestion.gameObject.SetActive(false);
                    QuestionBack.SetActive(false);
                    Title.gameObject.SetActive(true);
                    DescBack.SetActive(true);
                    StartQuiz.gameObject.SetActive(true);
                    StartQuiz.onClick.RemoveAllListeners();
                    StartQuiz.onClick.AddListener(() => sHandler.ExitQuiz());
                    VideoPanel.SetActive(false);
                    StartQuiz.transform.GetChild(0).GetComponent<Text>()
                        .SetText(linkInfo.action_text);
                    Title.SetText(PlanetStore.Instance.DetailInfo.title);
                    Description.SetText(linkInfo.text);
                    StartQuiz.GetComponent<Animator>().SetTrigger("trgFade");
                    ImageHelper.LoadImage(BackgroundImage.gameObject, linkInfo.link, null,
                        SetTexture,
                        () => { });
                    break;
            }
        }

        public void PlayVideo()
        {
            Handheld.PlayFullScreenMovie(m_VideoLink, Color.black, FullScreenMovieControlMode.Minimal);
        }

        /// <summary>
        /// Called when the scroller hides the cell. VideoPanel is left as it is, and the next
        /// SetData sets it.
        /// </summary>
        public void ClearData(Texture2D defaultBackground)
        {
            BackgroundImage.texture = defaultBackground;
            Title.gameObject.SetActive(false);
            DescBack.SetActive(false);
            StartQuiz.gameObject.SetActive(false);

            foreach (var item in OptionButtonList)
            {
                item.Button.gameObject.SetActive(false);
            }

            NextQuestion.gameObject.SetActive(false);
            QuestionBack.SetActive(false);
        }

        /// <summary>
        /// Runs for any option press. After the pressed button is marked, the loop stops at the
        /// first of the three buttons that is valid but still unpressed. If none remains, i reaches
        /// 3 and the page advances. For example, with A valid, B invalid and C valid: pressing A
        /// stops at C, then pressing C reaches 3 and advances. Pressing B alone never advances.
        /// </summary>
        private void CorrectAnswer(QuizScrollerHandler sHandler, int index, int dataIndex)
        {
            if (m_EnhancedScroller.snapping)
            {
                m_EnhancedScroller.snapping = false;
            }

            OptionButtonList[index].Press();

            int i = 0;
            for (; i < 3; i++)
            {
                if (!OptionButtonList[i].Pressed && OptionButtonList[i].AnswerInfo.isValid)
                {
                    break;
                }
            }

            if (i == 3)
            {
                StartCoroutine(WaitNextQuestion(sHandler, dataIndex));
            }
        }

        /// <summary>
        /// Horizontal dragging is off during the two-second wait, then turned back on before the
        /// handler moves to the next page.
        /// </summary>
        private IEnumerator WaitNextQuestion(QuizScrollerHandler sHandler, int dataIndex)
        {
            m_EnhancedScroller.ScrollRect.horizontal = false;
            yield return new WaitForSeconds(2f);
            m_EnhancedScroller.ScrollRect.horizontal = true;
            sHandler.NextQuestion(dataIndex);
        }

        /// <summary>
        /// The RectTransform is looked up once and cached. The UV rect is recomputed from the image
        /// rect and each new texture.
        /// </summary>
        private void SetTexture(Texture2D texture)
        {
            BackgroundImage.texture = texture;
            if (m_BackImageRT == null)
            {
                m_BackImageRT = BackgroundImage.GetComponent<RectTransform>();
            }
            BackgroundImage.uvRect = TextureHelper.CalcUVRect(m_BackImageRT.rect, texture);
        }
    }
}

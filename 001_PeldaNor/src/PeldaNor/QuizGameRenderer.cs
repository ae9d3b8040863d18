using System.Collections;
using System.Collections.Generic;
using Flux;
using PeldaNor;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public static class StoryTextAttributesExt
    {
        /// <summary>
        /// Logs each missing argument separately but applies nothing unless both are present, so a
        /// null text or null attributes never throws here.
        /// </summary>
        public static void SetAttributes(this StoryPlayer.StoryTextAttributes attributes, Text text)
        {
            if (text == null) Debug.LogError("[StoryTextAttributesExt SetAttributes] Text is null and shouldn't be");
            if (attributes == null) Debug.LogError("[StoryTextAttributesExt SetAttributes] Attributes is null and shouldn't be");
            
            if (text != null && attributes != null)
            {
                text.font = attributes.Font.FontAsset;
                text.fontSize = attributes.FontSize;
                text.color = attributes.Color.Color;
            }
        }
    }

    /// <summary>
    /// Must get everything from the store to set data
    /// </summary>
    public class QuizGameRenderer : FluxBaseRenderer
    {
        public Image BackgroundImage;
        /// <summary>
        /// Prefab with answer prefab used to be instantiated to fill widget with answers
        /// </summary>
        public QuizAnswerControl ItemPrefab;
        public Transform AnswerPanel;
        public Text QuizTitle;
        public Text QuizDescription;
        /// <summary>
        /// Image used to show the Question
        /// </summary>
        public Image DescPanelImage;
        public GameObject BlockPanel;

        /// <summary>
        /// Needed variables
        /// </summary>
        private QuizGameStore _Store;
        private bool _Uregistered;
        private AudioSource _AudioSource;
        private Dictionary<QuizAnswer,bool> _AnswerStateList;
        private Recycler _Recycler;
        private List<QuizAnswerControl> _ControlList;
	
        /// <summary>
        /// Use this for initialization
        /// </summary>
        private void Start ()
        {
            // The store must already exist when this renderer starts, because registering as an
            // observer is what lets Refresh receive quiz events.
            _Store = QuizGameStore.Instance;
            _Store.RegisterObserver(this);
            _Recycler = GetComponent<Recycler>();
            _AudioSource = GetComponent<AudioSource>();
            _AnswerStateList = new Dictionary<QuizAnswer, bool>();
            _ControlList = new List<QuizAnswerControl>();
            if (_Store.BackImage != null)
            {
                DescPanelImage.sprite = _Store.BackImage;
            }
           //Only use it to start cahining animation events
           StartCoroutine(TransitionAnimation(0f));
        }

        

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        private void Update()
        {

        }

        /// <summary>
        /// We need to initialize quiz data here.
        /// Flush all the control results and create another
        /// set of results which are needed plus store the reference
        /// </summary>
        private void InitQuiz()
        {
            _AnswerStateList.Clear();
            // Controls go back to the recycler instead of being destroyed, and the list is cleared
            // so the next question never keeps stale answers.
            if (_ControlList.Count > 0)
            {
                for (int i = 0; i < _ControlList.Count; i++)
                {
                    _Recycler.Recycle(_ControlList[i]);
                }
                _ControlList.Clear();
            }

            // CurrentQuiz must be lower than Quiz.Count here; the store only raises
            // QuizItemChanged while that holds.
            var answList = _Store.Quiz[_Store.CurrentQuiz].AnswerList;

            
            for (int i = 0; i < answList.Count; i++)
            {
                // The cast gives null if the recycler returns something other than
                // QuizAnswerControl, and SetData would then fail.
                var control = _Recycler.Create(ItemPrefab) as QuizAnswerControl;
                control.transform.SetParent(AnswerPanel,false);
                AudioClip clipToUse;
                // The sound for each answer is picked from its IsValid flag when the control is
                // built, not when it is tapped.
                if(answList[i].IsValid) clipToUse = _Store.CorrectAnswerClip;
                else clipToUse = _Store.WrongAnswerClip;

                control.SetData(answList[i],_Store.AnswerAttributes,clipToUse,new QuizAnswerControl.QuizCallbackToggle(OnQuizAnswserToggle));
                _ControlList.Add(control);
                // Dictionary.Add throws on a duplicate key, so the same QuizAnswer object must not
                // appear twice in one question.
                _AnswerStateList.Add(answList[i],false);
            }

            TextHelper.SetText(QuizTitle,_Store.QuizTitle,false);
            TextHelper.SetText(QuizDescription,_Store.Quiz[_Store.CurrentQuiz].QuizText,false);
            _Store.TitleAttributes.SetAttributes(QuizTitle);
            _Store.QuestionAttributes.SetAttributes(QuizDescription);

        }


        /// <summary>
        /// Main callback here from FLux
        /// </summary>
        /// <param name="refreshEvent"></param>
        public override void Refresh(IFluxEvent refreshEvent)
        {
	        if(refreshEvent is QuizItemChanged)
	        {
                // The correct clip plays again on the last right pick, then the transition waits
                // TransitionDelay seconds before swapping the question.
                PlayClip(_Store.CorrectAnswerClip);
                StartCoroutine(TransitionAnimation(_Store.TransitionDelay));
	        }
            else if (refreshEvent is QuizGameEnded)
            {
                PlayClip(_Store.VictoryClip);
                // Once the game ends the block panel stays on, so no further answers can be
                // picked.
                BlockPanel.SetActive(true);
            }
        }

        private IEnumerator TransitionAnimation(float delay)
        {
            // Input is blocked for the whole transition, so taps cannot dispatch actions against a
            // question that is being replaced.
            BlockPanel.SetActive(true);
            yield return new WaitForSeconds(delay);
            //First round, lets not make it special
            if (_ControlList.Count > 0)
            {
                for (int i = 0; i < _ControlList.Count; i++)
                {
                    _ControlList[i].SetAlpha(true);
                }
                // Eleven steps from alpha 1.0 down to 0.0, 0.1 seconds apart, about 1.1 seconds of
                // fade-out.
                for (int i = 10; i >= 0; i--)
                {
                    var clr = QuizTitle.color;
                    clr.a = i * 0.1f;
                    QuizTitle.color = clr;
                    clr = QuizDescription.color;
                    clr.a = i * 0.1f;
                    QuizDescription.color = clr;
                    yield return new WaitForSeconds(0.1f);
                }
                //Hold a little bit before showing the next content
                yield return new WaitForSeconds(1f);
            }
            //Make stuff visible now with a paced delay
            InitQuiz();
            // Ten steps from alpha 0.1 up to 1.0, about 1 second of fade-in; a delay of 0 still
            // adds about 2.1 seconds on later questions.
            for (int i = 1; i <= 10; i++)
            {
                var clr = QuizTitle.color;
                clr.a = i*0.1f;
                QuizTitle.color = clr;
                clr = QuizDescription.color;
                clr.a = i*0.1f;
                QuizDescription.color = clr;
                yield return new WaitForSeconds(0.1f);
            }
            BlockPanel.SetActive(false);
        }

        private void OnQuizAnswserToggle(QuizAnswer answer)
        {
            //Generates Flux Action for the received answer
            if (_AnswerStateList.ContainsKey(answer))
            {
                //Want to generate an action
                if (answer.IsValid)
                {
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.QUIZ_CORRECT_ANSWER));
                    _AnswerStateList[answer] = true;
                    //Only go to next question if all are correct.
                    foreach (var pair in _AnswerStateList)
                    {
                        // The question is done only when every valid answer is marked true;
                        // invalid ones always stay false, so wrong picks never block it.
                        if (pair.Key.IsValid != pair.Value) return;
                    }
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.QUIZ_NEXT_QUESTION));
                }
                else FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.QUIZ_WRONG_ANSWER));
            }
        }

        /// <summary>
        /// Safe fail to play clip when quiz don't have a
        /// clips
        /// </summary>
        /// <param name="clip">clip</param>
        private void PlayClip(AudioClip clip)
        {
            // A missing clip is skipped silently, so a quiz can run without any sounds.
            if (clip == null) return;
            _AudioSource.clip = clip;
            _AudioSource.Play();
        }

        private void OnDestroy()
        {
            // The flag keeps the store from being unregistered twice.
            if(!_Uregistered)
            {
                _Uregistered = true;
                if (_Store != null) _Store.UnregisterObserver(this);
            }
        }
    }
}

/*
 * Runs the diorama scene of fish views. It hides or activates each bound FishView according to
 * which fish types the FishesTable reports as unlocked. It plays the scripted sequences as
 * coroutines: first intro, new-entry unlock, the all-fishes-unlocked celebration, and a hero
 * fish's educational talk. Set must supply the table before Init builds the unlocked set that the
 * other methods read. Each public Start...Coroutine registers a one-shot completion callback, and
 * the coroutines drive the shared cutsceneCamera through ZoomCamera, the MainMenuUI popups and
 * balloon, and a one-frame input flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Sirenix.OdinInspector;

namespace Forge.Unity.IxraDor
{
    public class DioramaManager : MonoBehaviour
    {
        /// <summary>
        /// Static handle set in Awake and cleared in OnDestroy; a second component's Awake would
        /// replace it.
        /// </summary>
        private static DioramaManager _instance = null;
        public static DioramaManager Instance => _instance;

        [HeaderAttribute("CreaturesParameters")]FishesTable _fishesTable;
        /// <summary>
        /// Inspector-set pairs of fish type and scene view. Their order sets the stagger order in
        /// every sequence, and lookups by type or by view return the first matching pair.
        /// </summary>
        [SerializeField] private List<FishBinding> _fishesBindList;
        /// <summary>
        /// Views whose type is unlocked in the table, built only by Init; it stays null until Init
        /// runs, so the methods that read it need Init first.
        /// </summary>
        private HashSet<FishView> _unlockedFishesList;

        [HeaderAttribute("CutSceneParameters")]
        [SerializeField, Range(0, 1)] private float cameraTargetZoomInPerc = 0.4f;
        [SerializeField] private Camera cutsceneCamera;
        [SerializeField] private Transform endCameraLocator;
        [SerializeField] private AnimationCurve zoomInAnimCurve;
        [SerializeField] private AnimationCurve zoomOutAnimCurve;
        [SerializeField] private Vector3 cameraTargetOffset = Vector3.zero;
        [SerializeField] private MainMenuUI mainUI;

        [SerializeField] private float zoomDuration = 0.25f;
        [SerializeField] private float delayStartIntro = 1;
        [SerializeField] private float delayStartIntroPerCreature = 0.25f;
        [SerializeField] private float delayStartHappyPerCreature = 0.25f;
        [SerializeField] private float delayStopHappy = 0.25f;
        [SerializeField] private float delayStartEscapePerCreature = 0.25f;
        [SerializeField] private float crabIntroDelay = 1.5f;
        [SerializeField] private float crabIntroInputWaitDelay = 1.5f;
        [SerializeField] private float talkEndWaitDelay = 1f;

        private static readonly string CRAB_INTRO_KEY = "callToAction_start";
        private static readonly string CRAB_END_KEY = "callToAction_allFishesUnlocked";

        private FishView justTalkedFish;

        private bool _isReady;
        /// <summary>
        /// True only while an instance exists and Init has completed.
        /// </summary>
        public static bool IsReady => _instance != null && _instance._isReady;

        public FishesTable.FishType CurrentEduContentHero { get; set; }

        //CALLBACKS
        private bool waitingForAnyInput = false;
        /// <summary>
        /// Holds a key press for one frame: Update sets it, coroutines resumed by yield return null
        /// see it later in the same frame, and LateUpdate clears it.
        /// </summary>
        private bool anyUserInput = false;
        private event System.Action onFirstIntroCoroutineCompleted;
        private event System.Action onNewEntryUnlockCoroutineCompleted;
        private event System.Action onAllFishesUnlockedCoroutineCompleted;

        private Coroutine fishTalkCoroutine;
        /// <summary>
        /// Counts fish that reported reaching idle or float through OnFishAnimationDone during a
        /// talk; StartFishTalk resets it and waits on it.
        /// </summary>
        private int numberOfFishesReachingTheState;

        #region Life Cycle

        private void Awake()
        {
            _instance = this;
            // The start pose is captured once here; every talk zoom starts from it and returns to
            // it.
            cameraStartPos = cutsceneCamera.transform.position;
            cameraStartRot = cutsceneCamera.transform.rotation;

            mainUI.SetVideoButtonEnabled(false);
        }

        private void Update()
        {
            // Key presses are only recorded while a sequence has asked for them.
            if (waitingForAnyInput && Input.anyKeyDown)
            {
                anyUserInput = true;
            }
        }

        private void LateUpdate()
        {
            if (anyUserInput)
            {
                anyUserInput = false;
            }
        }

        private void OnDestroy()
        {
            _isReady = true;
            _instance = null;
        }

        public bool IsEduContentAlreadySeen()
        {
            return justTalkedFish != null;
        }

        #endregion Life Cycle

        public void Set(FishesTable fishesTable)
        {
            _fishesTable = fishesTable;
        }

        public void Init()
        {
            _unlockedFishesList = GetUnlockedFishes();

            // Every view starts invisible. Locked ones are also deactivated, while unlocked ones
            // stay active so ShowAllUnlocked and the sequences can reveal them.
            foreach (FishBinding type in _fishesBindList)
            {
                type.fishView.SetVisible(false);
                if (!(_unlockedFishesList.Contains(type.fishView)))
                {
                    type.fishView.gameObject.SetActive(false);
                }
            }

            mainUI.Show();
            _isReady = true;
        }

        public void SetUnlockedFishesVisibility(bool value)
        {
            foreach (FishView type in _unlockedFishesList)
            {
                type.SetVisible(value);
            }
        }

        public void ShowAllUnlocked()
        {
            // A set justTalkedFish means a talk just ended with the fish already on screen, so
            // this call only clears the marker and skips the re-spawn.
            if (justTalkedFish != null)
            {
                // Didn't renew fish
                justTalkedFish = null;
                return;
            }

            int numberOfCreature = 0;
            float delay = 0;
            foreach (FishView value in _unlockedFishesList)
            {
                // Stagger: the n-th unlocked fish starts n * delayStartIntroPerCreature seconds
                // in, e.g. 0, 0.25 and 0.5 s with the default. SpawnAndFloat is scheduled a hair
                // later so Show runs first.
                delay = numberOfCreature * delayStartIntroPerCreature;
                value.gameObject.SetActive(true);

                value.Invoke("Show", delay);
                value.Invoke("SpawnAndFloat", delay + Mathf.Epsilon);

                numberOfCreature++;
            }
        }

        /// <summary>
        /// Turns the table's unlocked types into a set, then keeps the views of the bindings whose
        /// type is in it. Duplicate types or views collapse.
        /// </summary>
        private HashSet<FishView> GetUnlockedFishes()
        {
            HashSet<FishesTable.FishType> fishTypes = new HashSet<FishesTable.FishType>();
            foreach (FishesTable.FishType fish in _fishesTable.GetUnlockedFishTypes())
            {
                fishTypes.Add(fish);
            }

            HashSet<FishView> fishViews = new HashSet<FishView>();
            foreach (FishBinding fish in _fishesBindList)
            {
                if (fishTypes.Contains(fish.fishType))
                {
                    fishViews.Add(fish.fishView);
                }
            }
            return fishViews;
        }

        #region Coroutine Start Animation

        public Coroutine StartFirstIntroCoroutine(System.Action onIntroCompleted)
        {
            // Removing before adding keeps the same delegate from being registered twice when this
            // start is called repeatedly; the coroutine clears the event after invoking it.
            onFirstIntroCoroutineCompleted -= onIntroCompleted;
            onFirstIntroCoroutineCompleted += onIntroCompleted;

            return StartCoroutine(FirstIntroAnimation_Coroutine());
        }

        public Coroutine StartNewEntryUnlockCoroutine(System.Action onEntryUnlockCompleted)
        {
            onNewEntryUnlockCoroutineCompleted -= onEntryUnlockCompleted;
            onNewEntryUnlockCoroutineCompleted += onEntryUnlockCompleted;
            
            return StartCoroutine(PlayNewEntryUnlockAnimation_Coroutine());
        }

        public Coroutine StartAllFishesUnlockedCoroutine(System.Action onAllFishesUnlockedCompleted)
        {
            onAllFishesUnlockedCoroutineCompleted -= onAllFishesUnlockedCompleted;
            onAllFishesUnlockedCoroutineCompleted += onAllFishesUnlockedCompleted;

            return StartCoroutine(AllFishesUnlocked_Coroutine());
        }

        /// <summary>
        /// Plays over every bound fish, unlocked or not. The fish appear staggered, then escape
        /// staggered, then all are deactivated and the main popup is shown.
        /// </summary>
        private IEnumerator FirstIntroAnimation_Coroutine()
        {
            yield return new WaitForSeconds(delayStartIntro);

            #region Start intro
            int numberOfCreature = 0;
            float delay = 0;
            foreach (FishBinding fish in _fishesBindList)
            {
                delay = numberOfCreature * delayStartIntroPerCreature;
                fish.fishView.gameObject.SetActive(true);
                fish.fishView.Invoke(nameof(FishView.Show), delay);
                fish.fishView.Invoke(nameof(FishView.SpawnAndFloat), delay + 0.0001f);
                numberOfCreature++;
            }
            #endregion

            // Waits for the whole stagger plus one second; with 5 fish and 0.25 that is 2.25 s.
            yield return new WaitForSeconds(delayStartIntroPerCreature * _fishesBindList.Count + 1);

            #region Start escape
            StartAllEscape();
            #endregion

            // Covers the escape stagger plus crabIntroDelay, e.g. 5 * 0.25 + 1.5 = 2.75 s, before
            // the fish are switched off.
            yield return new WaitForSeconds(delayStartEscapePerCreature * _fishesBindList.Count + crabIntroDelay);

            #region End intro
            foreach (FishBinding fish in _fishesBindList)
            {
                fish.fishView.gameObject.SetActive(false);
            }

            mainUI.ShowMainPopup();

            // One-shot: the callback runs once and the event is cleared, so a later run starts
            // with no stale handlers.
            if (onFirstIntroCoroutineCompleted != null)
            {
                onFirstIntroCoroutineCompleted();
                onFirstIntroCoroutineCompleted = null;
            }
            #endregion
        }

        #endregion Coroutine Start Animation

        private IEnumerator AllFishesUnlocked_Coroutine()
        {
            #region Zoom camera to end
            // Yielding the nested IEnumerator makes this coroutine wait until the camera reaches
            // endCameraLocator.
            yield return ZoomCamera(cutsceneCamera.transform.position, endCameraLocator.position, cutsceneCamera.transform.rotation, endCameraLocator.rotation, zoomDuration);
            #endregion
            #region Start Happy anim
            int numberOfCreature = 0;
            float delay = 0;
            foreach (FishBinding fish in _fishesBindList)
            {
                fish.fishView.InstantPose();
                // The wait after each fish grows with its index, giving gaps of 0, 0.25 and 0.5 s
                // with the default. The wait follows the pose, so the last fish adds one too.
                delay = numberOfCreature * delayStartHappyPerCreature;
                numberOfCreature++;
                yield return new WaitForSeconds(delay);
            }
            #endregion

            #region Crab poup

            AudioManager.Instance.PlayAndDestroySFX(AudioClipEnum.FIREWORKS);
            mainUI.SetCrabText(CRAB_END_KEY);

            yield return mainUI.StartCrabIntro();
            yield return new WaitForSeconds(crabIntroInputWaitDelay);

            #endregion

            #region WaitForUser
            // Stays in the loop below until a key press is seen; Update only sets anyUserInput
            // after this flag is raised.
            waitingForAnyInput = true;
            while (!(anyUserInput))
            {
                yield return null;
            }
            // Stop
            yield return mainUI.StopCrabIntro();
            #endregion
            yield return new WaitForSeconds(delayStopHappy);

            if (onAllFishesUnlockedCoroutineCompleted != null)
            {
                onAllFishesUnlockedCoroutineCompleted();
                onAllFishesUnlockedCoroutineCompleted = null;
            }
        }

        /// <summary>
        /// Fish unlocked earlier pop in already floating. After delayStartIntro the latest unlocked
        /// type spawns, then StartStageNewEntry spawns that type's view and waits delayStartIntro
        /// more.
        /// </summary>
        private IEnumerator PlayNewEntryUnlockAnimation_Coroutine()
        {
            FishesTable.FishType lastUnlockedType = _fishesTable.GetLatestUnlockedType();
            foreach (FishBinding type in _fishesBindList)
            {
                if (_unlockedFishesList.Contains(type.fishView) && type.fishType != lastUnlockedType)
                {
                    type.fishView.SetVisible(true);
                    type.fishView.InstantFloat();
                }
            }
            yield return new WaitForSeconds(delayStartIntro);

            foreach (FishBinding type in _fishesBindList)
            {
                if (_unlockedFishesList.Contains(type.fishView) && lastUnlockedType == type.fishType)
                {

                    type.fishView.SetVisible(true);
                    type.fishView.SpawnAndFloat();
                }
            }
            yield return StartStageNewEntry(lastUnlockedType);

            if (onNewEntryUnlockCoroutineCompleted != null)
            {
                onNewEntryUnlockCoroutineCompleted();
                onNewEntryUnlockCoroutineCompleted = null;
            }
        }

        private void StartAllEscape()
        {
            int numberOfCreature = 0;
            foreach (FishBinding creature in _fishesBindList)
            {
                // Escape is scheduled n * delayStartEscapePerCreature seconds ahead for the n-th
                // binding; this method returns at once.
                creature.fishView.Invoke(nameof(FishView.Escape), numberOfCreature * delayStartEscapePerCreature);
                numberOfCreature++;
            }
        }

        private IEnumerator StartStageNewEntry(FishesTable.FishType newEntryType)
        {
            FishView fish = GetFishViewByType(newEntryType);

            fish.SetVisible(true);
            fish.SpawnAndFloat();
            yield return new WaitForSeconds(delayStartIntro);
        }

		#region Talk Functions

        /// <summary>
        /// Stops a running talk before starting another, so only one talk moves the camera at a
        /// time.
        /// </summary>
        public void StartCurrentHeroTalk(System.Action onHeroTalkEnded)
        {
            if (fishTalkCoroutine != null)
            {
                StopCoroutine(fishTalkCoroutine);
            }

            fishTalkCoroutine = StartCoroutine(StartFishTalk(CurrentEduContentHero, onHeroTalkEnded));
        }

        public IEnumerator StartFishTalk(FishesTable.FishType fishHeroType, System.Action onFishTalkEnded)
        {

            FishView _currentZoomedFish = GetFishViewByType(fishHeroType);

            // The target sits cameraTargetZoomInPerc of the way from the start position to the
            // fish, plus the offset. For example, start (0,0,0), fish (10,0,0) and 0.4 give
            // (4,0,0).
            Vector3 targetPos = _currentZoomedFish.transform.position - (_currentZoomedFish.transform.position - cameraStartPos) * (1 - cameraTargetZoomInPerc) + cameraTargetOffset;
            // The rotation looks along the start-to-fish line, not from the target position.
            Quaternion targetRot = Quaternion.LookRotation(_currentZoomedFish.transform.position - cameraStartPos);

            // Music is lowered for the talk and set back to 1 before the zoom-out.
            AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Music, 0.12f);

            numberOfFishesReachingTheState = 0;

            float cameraAnimationTime = zoomDuration;
            int numberOfFishes = 0;
            #region Zoom In

            // Each other unlocked fish subscribes to state reports and escapes, with
            // delayStartEscapePerCreature between them. The one whose count reaches
            // _unlockedFishesList.Count - 1 does not wait; it sets the zoom time to its escape
            // clip length instead. With 3 unlocked fish including the hero, the first waits and
            // the second sets the time.
            foreach (FishBinding fish in _fishesBindList)
            {
                if (fish.fishType != fishHeroType && _unlockedFishesList.Contains(fish.fishView))
                {

                    numberOfFishes++;
                    fish.fishView.onStateReached += OnFishAnimationDone;
                    fish.fishView.Escape();

                    if (numberOfFishes < _unlockedFishesList.Count - 1)
                    {
                        yield return new WaitForSeconds(delayStartEscapePerCreature);
                    }
                    else
                    {
                        cameraAnimationTime = fish.fishView.GetAnimTimeLenght(FSM_Constants.ANIMATION_NAME_ESCAPE);
                    }
                }

            }

            // If no other fish escaped, the zoom keeps zoomDuration.
            yield return ZoomCamera(cutsceneCamera.transform.position, targetPos, cutsceneCamera.transform.rotation, targetRot, cameraAnimationTime);

            #endregion

            #region Show Message
            ApplicationController appController = ApplicationController.GetInstance();
            FishesTable.FishData fishData = appController.GetFishesTable().GetFishData(fishHeroType);
            AudioClip clip = fishData.eduDubClip;
            string text = Service.Instance.GetText(fishData.eduBaloonLocKey);

            _currentZoomedFish.Talk(clip);

            mainUI.ShowTalkBallon(text);

            // The balloon stays up for the dub clip's length plus talkEndWaitDelay.
            yield return new WaitForSeconds(clip.length + talkEndWaitDelay);

            mainUI.HideTalkBallon();

            _currentZoomedFish.StopTalk();

            #endregion
            yield return new WaitForSeconds(zoomDuration / 2);
            #region Zoom Out

            AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Music, 1f);

            // The seen flag is written and saved only the first time.
            if (!fishData.lockableObject.alreadySeen)
            {
                fishData.lockableObject.alreadySeen = true;
                appController.Save();
            }

            // Reset so that only reports from the return phase count toward the wait below.
            numberOfFishesReachingTheState = 0;
            numberOfFishes = 0;
            foreach (FishBinding fish in _fishesBindList)
            {
                if (fish.fishType != fishHeroType && _unlockedFishesList.Contains(fish.fishView))
                {
                    numberOfFishes++;

                    // The first returning fish starts the zoom-out without waiting on it, timed to
                    // its spawn clip, so the camera pulls back while the fish reappear.
                    if (numberOfFishes == 1)
                    {
                        cameraAnimationTime = fish.fishView.GetAnimTimeLenght(FSM_Constants.ANIMATION_NAME_SPAWN);
                        StartCoroutine(ZoomCamera(cutsceneCamera.transform.position, cameraStartPos, cutsceneCamera.transform.rotation, cameraStartRot, cameraAnimationTime, false));
                    }

                    fish.fishView.SpawnAndFloat();

                    if (numberOfFishes < _unlockedFishesList.Count - 1)
                    {
                        yield return new WaitForSeconds(delayStartEscapePerCreature);
                    }
                }
            }

            // With only the hero unlocked, no fish started the zoom-out, so it runs here and is
            // awaited, with cameraAnimationTime still zoomDuration.
            if (_unlockedFishesList.Count <= 1)
            {
                yield return ZoomCamera(cutsceneCamera.transform.position, cameraStartPos, cutsceneCamera.transform.rotation, cameraStartRot, cameraAnimationTime, false);
            }

            // Wait for all fishes to reach idle and correct pos
            while(numberOfFishesReachingTheState < (_unlockedFishesList.Count - 1))
            {
                yield return null;
            }
            #endregion
            
            // Handlers added during the zoom-in are removed, so later state reports from these
            // views no longer change the counter.
            foreach (FishBinding fish in _fishesBindList)
            {
                if (fish.fishType != fishHeroType && _unlockedFishesList.Contains(fish.fishView))
                {
                    fish.fishView.onStateReached -= OnFishAnimationDone;
                }
            }
            #region end

            // Marks the talk as done; ShowAllUnlocked and IsEduContentAlreadySeen read this.
            justTalkedFish = _currentZoomedFish;

            #endregion

            // Cleared before the callback so StartCurrentHeroTalk no longer sees a running talk.
            fishTalkCoroutine = null;
            if (onFishTalkEnded != null)
            {
                onFishTalkEnded();
            }
        }

        public void StopTalk()
        {
        }

		#endregion

        #region Animation util functions

		/// <summary>
		/// Moves cutsceneCamera from source to target, using the chosen curve to map
		/// elapsed/animationTime to the lerp factor. The loop exits before the factor reaches 1, so
		/// the final line snaps to the exact target. An animationTime of zero or less snaps at
		/// once.
		/// </summary>
		private IEnumerator ZoomCamera(Vector3 sourcePosition, Vector3 targetPosition, Quaternion sourceRotation, Quaternion targetRotation, float animationTime, bool isZoomIn = true)
        {
            float time = 0;
            float t = 0;
            AnimationCurve animationCurve = isZoomIn ? zoomInAnimCurve : zoomOutAnimCurve;
            while (time < animationTime)
            {
                t = animationCurve.Evaluate(time / animationTime);

                cutsceneCamera.transform.SetPositionAndRotation(Vector3.Lerp(sourcePosition, targetPosition, t), Quaternion.Lerp(sourceRotation, targetRotation, t));

                time += Time.deltaTime;
                yield return null;
            }

            cutsceneCamera.transform.SetPositionAndRotation(targetPosition, targetRotation);
        }

		#endregion

		
		/// <summary>
		/// Returns the view of the first binding with this type, or null when none matches.
		/// </summary>
		public FishView GetFishViewByType(FishesTable.FishType fishType)
        {
            foreach (FishBinding fish in _fishesBindList)
            {
                if (fish.fishType == fishType)
                {
                    return fish.fishView;
                }
            }

            return null;
        }

        public FishesTable.FishType GetTypeByFishView(FishView fishView)
        {
            foreach (FishBinding fish in _fishesBindList)
            {
                if(fish.fishView == fishView)
                {
                    return fish.fishType;
                }
            }

            // FishType.None is returned for a view with no binding.
            return FishesTable.FishType.None;
        }

        #region Interactions management

        bool interactable = true;
        /// <summary>
        /// Applies only on change. The cache starts true, so a first call with true does nothing.
        /// Each view needs a BoxCollider for this to work.
        /// </summary>
        public void SetAllFishesInteractable(bool value)
        {
            if (interactable != value)
            {
                foreach (FishBinding fish in _fishesBindList)
                {
                    fish.fishView.GetComponent<BoxCollider>().enabled = value;
                }

                interactable = value;
            }
        }

        Vector3 cameraStartPos = Vector3.one;
        Quaternion cameraStartRot = Quaternion.identity;
        #endregion

        /// <summary>
        /// Counts a fish as settled on either the idle or the float state; other states are
        /// ignored.
        /// </summary>
        private void OnFishAnimationDone(int animationState)
        {
            if(animationState == FSM_Constants.ANIMATOR_STATE_IDLE)
            {
                numberOfFishesReachingTheState++;
            }

            if (animationState == FSM_Constants.ANIMATOR_STATE_FLOAT)
            {
                numberOfFishesReachingTheState++;
            }
        }
    }
}

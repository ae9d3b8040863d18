/*
 * Holds the state of one bubble-shooting round and turns dispatched actions into state changes
 * plus change events for listeners. Initialize reads the saved level and the navigation payload,
 * then StartGame derives the difficulty tier, segment counts and starting bubble stock from that
 * level. OnDispatch then adjusts the bubble stock as shots resolve and stars arrive, and gates the
 * start, pause and end of play. On goal completion it turns the remaining stock into unlocked
 * stars and saves progress. The star-tank anchors must be dispatched before either position getter
 * is used.
 */
using System.Linq;
using System.Collections.Generic;
using FluxUnity;
using PeldaNor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PeldaNor
{
    public class BubblezorStore : FluxBaseMonoBehaviourStore<BubblezorStore>
    {
        public List<Color> ColorList;
        public List<BubbleLevel> BubbleLevelList;
        public List<BubbleOnboardingLevel> OnBoardingList;
        public SurpriseProgress SurpriseProgress { get; private set; }
        public SegmentDifficulty Difficulty { get; private set; }
        public int NumSegCurDiff { get; private set; }
        public int NumSegPrevDiff { get; private set; }

        public int InitialSegmentLength { get; private set; }
        public int AvailableBubbles { get; private set; }
        public int MaxBubbles { get; private set; }
        public int ProgressLevel { get; private set; }
        public bool GameEnded { get; private set; }
        public bool GamePaused { get; private set; }
        public Color FamilyColor { get; private set; }
        public SurpriseItem SurpriseItem { get; private set; }
        public int MaxSegments = 10;
        private bool m_GameStarted;
        private StarTankInfo m_StartTankInfo;

        public override int FluxStoreID { get { return 12; } }
        public override IFluxDispatcher Dispatcher { get { return FluxDispatcher<MKDispatcher>.Instance; } }

        protected override void Initialize()
        {
            m_GameStarted = false;
            MaxBubbles = 100;

            // Set before StartGame runs, because StartGame derives every difficulty value from it;
            // a saved level of 0 gives ProgressLevel 1.
            ProgressLevel = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.BublezorProgressLevel + 1;
            Debug.Log("Store initialized");
            base.Initialize();

            InitialSegmentLength = 0;

            Physics.gravity = new Vector3(0f, -9.8f, 0f);

            // With no game parameters in the transition payload, a placeholder progress, a grey
            // family colour and a random item from the full surprise list are used instead.
            var parameters = FluxBaseStore<AppNavigationStore>.Instance.TransitionPayload as PlaySurpriseryGameParameters;
            if (parameters == null)
            {
                SurpriseProgress = new SurpriseProgress(0);
                FamilyColor = Color.grey;
                var items = FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList.Values.ToList();
                SurpriseItem = items[Random.Range(0, items.Count)];
            }
            else
            {
                SurpriseProgress = parameters.SurpriseProgress;
                FamilyColor = parameters.FamilyColor;
                SurpriseItem = parameters.SurpriseItem;
            }
            StartGame(SurpriseProgress);
        }

        public override void OnDispatch(IFluxAction action)
        {
            if (action is BubbleAddEvent)
            {
                EmitChanges((BubbleAddEvent)action);
            }
            else if (action is BubbleAddRootEvent)
            {
                EmitChanges((BubbleAddRootEvent)action);
            }
            else if (action is BubbleAddResultEvent)
            {
                var ev = (BubbleAddResultEvent)action;

                // Each three disconnected bubbles refund one shot, truncated: 7 disconnected gives
                // 2. The refund is capped at MaxBubbles before Reload charges the shot, so at 100
                // a refund of 2 still ends at 99.
                IncrementBubble((int)(ev.DisconnectNum / 3f));
                EmitChanges(ev);
                Reload();
            }
            else if (action is MK_BUBBLE_STAR_REPLENISH)
            {
                IncrementBubble(10);

                EmitChanges(new BubblezorStarReplenished());
            }
            else if (action is BombExplodedEvent)
            {
                EmitChanges((BombExplodedEvent)action);
            }
            else if (action is MK_BUBBLE_VIEWPORT_MOVED)
            {
                // Only the first viewport move emits the game-start event; every move, the first
                // included, emits a pan-end event.
                if (!m_GameStarted)
                {
                    m_GameStarted = true;
                    EmitChanges(new BubbleGameStartEvent());
                }

                EmitChanges(new BubblePanEndEvent());
            }
            else if (action is BubblePanEvent)
            {
                var pe = (BubblePanEvent)action;

                // Keeps the first non-zero segment end; a pan reporting 0 leaves it unset, so a
                // later pan can fill it.
                if (InitialSegmentLength == 0)
                {
                    InitialSegmentLength = pe.SegmentEnd;
                }

                EmitChanges(pe);
            }
            else if (action is MK_BUBBLE_GOALCOMPLETE)
            {
                // Every 25 remaining bubbles earn a star, truncated and capped at 3: 60 bubbles
                // give 2, and 85 give 3.
                var gain = (int)Mathf.Clamp((float)AvailableBubbles / 25f, 0f, 3f);
                var stars = SurpriseProgress.UnlockStars(gain);

                GameEnded = true;

                // Progress is recorded and saved only when the surprise progress has a non-zero
                // ID.
                if (SurpriseProgress.ID != 0)
                {
                    SurpriseProgress.LastUnlock = stars;
                    FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.OnFinishSurpriseryGame(SurpriseryMiniGameType.Bubblezor);
                    FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.Save();
                }

                GamePaused = true;
                EmitChanges(new BubbleGameEndEvent { StarsGained = stars });
            }
            else if (action is BubblePopEvent)
            {
                EmitChanges((BubblePopEvent)action);
            }
            else if (action is MK_BUBBLE_STARTANK_ANCHORS)
            {
                var ev = (MK_BUBBLE_STARTANK_ANCHORS)action;
                m_StartTankInfo = ev.StarTankInfo;
                EmitChanges();
            }
            else if (action is MK_BUBBLE_ONBOARDING_START)
            {
                GamePaused = true;
                EmitChanges();
            }
            else if (action is MK_BUBBLE_ONBOARDING_END)
            {
                GamePaused = false;
                EmitChanges();
            }
        }

        public Vector3 GetCurrentStarPosition()
        {
            // Picks one of three star slots by stock: 0–24 bubbles give slot 0, 25–49 slot 1, and
            // 50 or more slot 2.
            var i = (int)Mathf.Clamp((float)AvailableBubbles / 25f, 0f, 2f);
            return m_StartTankInfo.StarPositions[i];
        }

        public Vector3 GetTankPosition()
        {
            return m_StartTankInfo.WorldPosition;
        }

        /// <summary>
        /// Adds bubbles and caps the total at MaxBubbles, which Initialize sets to 100.
        /// </summary>
        private void IncrementBubble(int count)
        {
            AvailableBubbles += count;
            if (AvailableBubbles > MaxBubbles)
            {
                AvailableBubbles = MaxBubbles;
            }
        }

        /// <summary>
        /// Charges one shot, never letting the stock drop below 0, then tells the cannon to reload.
        /// </summary>
        private void Reload()
        {
            AvailableBubbles--;

            if (AvailableBubbles < 0)
            {
                AvailableBubbles = 0;
            }

            var e = new CannonReloadEvent();

            EmitChanges(e);
        }

        private void StartGame(SurpriseProgress sp)
        {
            // The tier advances every 2 × MaxSegments progress levels. With MaxSegments 10, level
            // 1 gives tier 0 with NumSegCurDiff 1 and NumSegPrevDiff 0. Level 25 gives midValue
            // 12.5, tier 1, current 3 and previous 10 − 3 = 7. Level 61 gives tier 3, which is
            // capped to 2 with all 10 segments at the current difficulty.
            var midValue = ProgressLevel / 2f;
            var difTier = (int)(midValue / MaxSegments);

            if (difTier > 2)
            {
                difTier = 2;
                NumSegCurDiff = MaxSegments;
                NumSegPrevDiff = 0;
            }
            else
            {
                NumSegCurDiff = ((int)(midValue % MaxSegments)) + 1;
                NumSegPrevDiff = Mathf.Clamp(Mathf.Clamp((MaxSegments * difTier), 0, 10) - NumSegCurDiff, 0, 9);
            }

            // Lower tiers start with a bigger stock: 85 bubbles at tier 0, 40 at tier 1 and none
            // at tier 2.
            if (difTier == 0)
            {
                AvailableBubbles = 85;
            }
            else if (difTier == 1)
            {
                AvailableBubbles = 40;
            }
            else
            {
                AvailableBubbles = 0;
            }

            // Relies on SegmentDifficulty values 0, 1 and 2 matching the tiers.
            Difficulty = (SegmentDifficulty)difTier;
        }
    }
}

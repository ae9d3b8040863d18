/*
 * Builds and runs the board of a memory card game in Unity, reacting to events from a game store
 * and an onboarding store. Once assets are loaded it spawns pooled cards and gives each random
 * pair a shared image and ID. It maps the laid-out grid into a column/row array and plays a
 * deal-in animation, and only then sets Ready. While playing, each frame may show a hint or drop a
 * power-up. Card taps run through a coroutine that holds up to two cards, while picked power-ups
 * reveal a row, column or pair. A blocker object stays active while a comparison or power effect
 * is running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using PoolingSystem;

using FluxUnity;
using StoryPlayer.OnBoarding;

namespace StoryPlayer.MemoryGame
{
    public class MemBoardRenderer : FluxBaseRenderer
    {
        /// <summary>
        /// Pool names shared with PoolManager; the effects pool is looked up by name and is
        /// expected to exist already before LoadAssets adds options to it.
        /// </summary>
        const string POOL_CARDS = "Cards";
        const string POOL_EFFECTS = "Effects";
        const string POOL_POWERUPS = "PowerUps";

        /// <summary>
        /// Seconds without a match or hint reset before a hint is considered.
        /// </summary>
        const float HINT_INTERVAL = 14f;
        /// <summary>
        /// Base reveal time for power-ups, scaled down by difficulty in Start.
        /// </summary>
        const float SHOW_INTERVAL = 2.5f;

        /// <summary>
        /// Seconds between power-up spawns; LoadAssets also reuses it as a pixel offset above the
        /// top of the screen for the spawn height.
        /// </summary>
        const float TIME_BETWEEN_POWERUPS = 10;
        const float SHAKE_DURATION = 0.5f;

        /// <summary>
        /// Power-ups stop spawning once the unmatched cards drop to about this many (see
        /// UpdatePowerSpawning).
        /// </summary>
        const int POWER_MIN_CARDS = 4;

        #region Public Variables

        public MemGameStore GStore { get; private set; }

        public bool Ready { get; private set; }

        /// <summary>
        /// True while one card has been turned and is waiting for its partner.
        /// </summary>
        public bool HasCardSelected { get { return m_FirstCard != null; } }

        /// <summary>
        /// Set while a picked power-up is playing; it keeps the blocker on so DoProcessCard does
        /// not release it early.
        /// </summary>
        public bool HasPowerActive { get; private set; }

        #endregion

        #region Private Fields

        [Header("References")]

        [SerializeField]
        private MemCard           m_ItemPrefab            = null;
        [SerializeField]
        private Transform         m_Root                  = null;
        [SerializeField]
        private GameObject        m_Blocker               = null;
        [SerializeField] 
        private GridLayoutGroup   m_Grid                  = null;
        [SerializeField]
        private Transform         m_Recycler              = null;
        [SerializeField]
        private Transform         m_RecyclerPowers        = null;

        [Header("Effects")]

        [SerializeField]
        private ParticleSystem    m_HintEffect            = null;
        [SerializeField]
        private ParticleSystem    m_VictoryEffect         = null;
        [SerializeField]
        private ParticleSystem    m_TrailEffect           = null;
        [SerializeField]
        private ParticleSystem    m_PairEffect            = null;
        [SerializeField]
        private AudioClip         m_DrawCard              = null;

        [Header("PowerUps")]

        [SerializeField]
        private MemGamePowerUp    m_PowerUpPrefab         = null;
        [SerializeField]
        private ParticleSystem    m_PowerCollectedEffect  = null;
        [SerializeField]
        private AudioClip         m_PowerCollected        = null;
        [SerializeField]
        private AudioClip         m_PowerSequence         = null;
        [SerializeField]
        private AudioClip         m_PowerPair             = null;

        private OnBoardingStore   m_OStore                = null;

        private bool              m_Unregistered          = false;

        /// <summary>
        /// Every spawned card, in spawn order, which is also their child order under m_Root and so
        /// the grid order.
        /// </summary>
        private List<MemCard>     m_CardList              = null;
        /// <summary>
        /// Cards currently being compared; the first is set on the first tap and both are cleared
        /// once the comparison ends.
        /// </summary>
        private MemCard           m_FirstCard             = null;
        private MemCard           m_SecondCard            = null;

        private AudioSource       m_AudioSource           = null;

        /// <summary>
        /// Timestamp the hint timer counts from; matches, hint hides and skipped hints all reset
        /// it.
        /// </summary>
        private System.DateTime   m_LastMatchTime;

        private int               m_RowCount;
        private int               m_ColumnCount;
        /// <summary>
        /// Indexed [column, row]; cells beyond the card count stay null.
        /// </summary>
        private MemCard[,]        m_CardBoard;

        private bool              m_HintShowing           = false;
        /// <summary>
        /// True during the wait after a correct pair is found, so ActivatePower leaves those two
        /// cards and the coroutine alone.
        /// </summary>
        private bool              m_ProcessingCorrectMatch = false;

        private ParticleSystem    m_HintFirst;
        private ParticleSystem    m_HintSecond;

        /// <summary>
        /// Seconds accumulated toward the next power-up spawn.
        /// </summary>
        private float             m_PowerUpTimer;

        private MemGamePowerUp    m_CurrentPowerUp;

        private float             m_ScreenHeightOffset;

        private float             m_ShowTime;

        /// <summary>
        /// Last card coroutine started, kept so ActivatePower can stop it.
        /// </summary>
        private IEnumerator  m_ProcessCardsCourotine;
        #endregion

        #region Data structure Ctor

        /// <summary>
        /// Score of one row or column in FlipCardSequence: which axis, its index and how many
        /// unmatched cards it holds.
        /// </summary>
        private struct FindResult
        {
            public bool Column;
            public int Index;
            public int Count;
        }

        #endregion

        #region MonoBehaviours

        void Start()
        {
            // Both stores are singletons; registering makes Refresh receive their events until
            // OnDestroy unregisters.
            GStore = FluxBaseMonoBehaviourStore<MemGameStore>.Instance;
            m_OStore = FluxBaseStore<OnBoardingStore>.Instance;

            GStore.RegisterObserver(this);
            m_OStore.RegisterObserver(this);

            // Starting at 5 makes the first power-up appear after 5 seconds of play instead of 10.
            m_PowerUpTimer = 5;

            // Casts the difficulty to an int and scales the reveal time by it, e.g. 0 gives 2.5
            // seconds and 1 gives 0 seconds.
            m_ShowTime = SHOW_INTERVAL - (SHOW_INTERVAL * (int)GStore.Difficulty);

            // If the game is already Ready when this object starts, the assets are loaded now;
            // otherwise the MemAssetsLoaded event in Refresh triggers it.
            if (GStore.GameState >= MiniGameState.Ready)
                LoadAssets();
        }

        void Update()
        {
            // Hints and power-ups only tick during play and after the deal animation has set
            // Ready.
            if (GStore.GameState != MiniGameState.Playing || !Ready) return;

            UpdateHint();
            UpdatePowerSpawning();
        }

        void OnDestroy()
        {
            // The flag stops the observers from being unregistered twice.
            if (m_Unregistered) return;

            m_Unregistered = true;

            if (GStore != null)
                GStore.UnregisterObserver(this);

            if (m_OStore != null)
                m_OStore.UnregisterObserver(this);
        }

        #endregion

        #region FluxBaseRenderer Implementation

        /// <summary>
        /// Dispatches store events by type; other event types are ignored.
        /// </summary>
        public override void Refresh(IFluxEvent refreshEvent)
        { 
            if (refreshEvent is MemAssetsLoaded)
            {
                LoadAssets();
            }
            else if (refreshEvent is MemGameEnded)
            {
                PlayClip(GStore.VictoryClip);
                m_VictoryEffect.Stop();
                m_VictoryEffect.Play();

                m_FirstCard = null;
                m_SecondCard = null;

                // Clearing Ready stops Update from running hints or power-up spawns after the game
                // ends.
                Ready = false;
            }
            else if (refreshEvent is OnBordingStateChanged)
            {
                // Runs only between the first and second onboarding steps while the overlay is
                // visible; it then points at the partner of the card the first step highlighted.
                if (m_OStore.MemoryFirstOnBoardCompleted && !m_OStore.MemorySecondOnBoardCompleted && OnBoardingControl.Instance.Showing && GStore.ShowOnBoarding)
                {
                    OnBoardingControl.Instance.Hide();

                    // Finds the other card with the same ID as m_CardList[0], which ShowOnBoarding
                    // pointed at.
                    MemCard card = m_CardList.First(c => c.ID == m_CardList[0].ID && c != m_CardList[0]);
                    OnBoardingControl.Instance.ShowClickHoverUiElement(card.FocusedRt);
                }
            }
            else if (refreshEvent is MemPickedPower)
            {
                ActivatePower((refreshEvent as MemPickedPower).Type);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The card argument is not used; a tap is accepted while fewer than two cards are held.
        /// </summary>
        public bool CanProcessCard(MemCard card)
        {
            return m_FirstCard == null || m_SecondCard == null;
        }

        public void ProcessCard(MemCard newCard)
        {
            // Turning a card also hides any hint and restarts the hint timer.
            HideHint();

            PlayClip(GStore.TurnClip);

            // The coroutine is kept in a field so ActivatePower can stop it while it waits.
            m_ProcessCardsCourotine = null;
            m_ProcessCardsCourotine = DoProcessCard(newCard);
            StartCoroutine(m_ProcessCardsCourotine);
        }

        #endregion

        #region Private Methods

        private void LoadAssets()
        {
            // Sets up pools for power-ups and for the collect and pair effects, which spawn and
            // return on their own once their duration ends.
            PoolManager.CreatePool(POOL_POWERUPS, m_PowerUpPrefab.gameObject, 2, false, 0, m_RecyclerPowers);
            PoolManager.CreatePoolOptionsContainer(PoolManager.GetPool(POOL_EFFECTS), m_PowerCollectedEffect.gameObject, 2, false, 0);
            PoolManager.CreatePoolOptionsContainer(PoolManager.GetPool(POOL_EFFECTS), m_PairEffect.gameObject, 2, false, 0);

            m_CardList = new List<MemCard>();
            m_AudioSource = GetComponent<AudioSource>();

            // Fit is checked against the canvas reference resolution, not the actual screen size.
            Vector2 referenceResolution = GStore.GameCanvas.GetComponent<CanvasScaler>().referenceResolution;

            // World-space y just above the top edge of the screen, where power-ups spawn.
            m_ScreenHeightOffset = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height + TIME_BETWEEN_POWERUPS, 0)).y;

            // Sounds set on the store take the place of the serialized defaults; a null store
            // value keeps the default.
            if (GStore.PowerCollectedSound != null)
                m_PowerCollected = GStore.PowerCollectedSound;

            if (GStore.PowerShowPairActivatedSound != null)
                m_PowerPair = GStore.PowerShowPairActivatedSound;

            if (GStore.PowerShowSequenceActivatedSound != null)
                m_PowerSequence = GStore.PowerShowSequenceActivatedSound;

            m_Grid.spacing = GStore.CellSpacing;
            m_Grid.cellSize = GStore.CellSize;

            // Counts the cells that fit per axis with spacing on both sides, e.g. 1080x1920 with
            // 200 cells and 10 spacing gives width (int)(1080/220)-1 = 3 and height
            // (int)(1920/220) = 8.
            int width = (int)(referenceResolution.x / (GStore.CellSize.x + GStore.CellSpacing.x * 2)) - 1;
            int height = (int)(referenceResolution.y / (GStore.CellSize.y + GStore.CellSpacing.y * 2));

            // An oversized layout only logs a warning and still builds.
            if (width * height < GStore.NumCards * 2)
            {
                Debug.LogWarning(string.Format("The defined configuration does not fit inside the screen. At the current size and spacing, you can only fit: ({0}, {1})", height, width));
            }

            // Constraint count is the square root of the card total, rounded down and capped by
            // the fitting height, e.g. 6 pairs gives 12 cards and (int)sqrt(12) = 3.
            m_RowCount = (int)Mathf.Sqrt(GStore.NumCards * 2);

            if (m_RowCount > height)
                m_RowCount = height;

            m_Grid.constraintCount = m_RowCount;

            PoolManager.CreatePool<MemCard>(POOL_CARDS, m_ItemPrefab, GStore.NumCards, false, 0, m_Recycler);

            List<MemCard> m_FaceUpCards = new List<MemCard>();
            List<Sprite> assets = new List<Sprite>(GStore.CardImages);

            // Spawns two cards per pair; both lists start with the same cards.
            for (int i = 0; i < GStore.NumCards * 2; i++)
            {
                MemCard card = PoolManager.Pools[POOL_CARDS].Spawn<MemCard>(m_ItemPrefab);
                card.transform.SetParent(m_Root, false);

                m_CardList.Add(card);
                m_FaceUpCards.Add(card);
            }

            // Each pass picks two random unassigned cards, gives them the same random image and
            // pair ID i, then removes that image so no two pairs share one; CardImages needs at
            // least NumCards sprites.
            for (int i = 0; i < GStore.NumCards; i++)
            {
                int index = Random.Range(0, m_FaceUpCards.Count);
                int imgIndex = Random.Range(0, assets.Count);

                m_FaceUpCards[index].Initialize(assets[imgIndex], GStore.CardFrontLayerSprite, GStore.CardBackLayerSprite, GStore.CardBackSprite, GStore.CardLayer2Offset, i, this, GStore.ShouldAnimateCardsFacingDown);

                m_FaceUpCards.RemoveAt(index);

                index = Random.Range(0, m_FaceUpCards.Count);

                m_FaceUpCards[index].Initialize(assets[imgIndex], GStore.CardFrontLayerSprite, GStore.CardBackLayerSprite, GStore.CardBackSprite, GStore.CardLayer2Offset, i, this, GStore.ShouldAnimateCardsFacingDown);

                m_FaceUpCards.RemoveAt(index);
                assets.RemoveAt(imgIndex);
            }
            
            m_LastMatchTime = System.DateTime.Now;

            // Two hint particle systems are spawned once and reused by ShowHint and HideHint by
            // toggling them.
            m_HintFirst = PoolManager.Pools[POOL_EFFECTS].Spawn<ParticleSystem>(m_HintEffect);
            m_HintSecond = PoolManager.Pools[POOL_EFFECTS].Spawn<ParticleSystem>(m_HintEffect);

            m_HintFirst.gameObject.SetActive(false);
            m_HintSecond.gameObject.SetActive(false);

            // The grid must be mapped before ShuffleCards disables the layout and moves the cards.
            ProcessCardGrid();
            ShuffleCards();
        }

        private void ProcessCardGrid()
        {
            // Forces the layout now so the anchored positions read below reflect the grid and not
            // the positions at spawn.
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_Grid.GetComponent<RectTransform>());

            m_ColumnCount = 0;

            // Calculate the number of columns
            List<float> xPositions = new List<float>();
            // Counts distinct x positions from the first card on; the first repeated x means the
            // next row has begun, e.g. x values 0,220,440,0 give 3 columns.
            foreach(MemCard card in m_CardList)
            {
                RectTransform rt = card.GetComponent<RectTransform>();

                if (xPositions.Contains(rt.anchoredPosition.x))
                {
                    break;
                }

                xPositions.Add(rt.anchoredPosition.x);
                m_ColumnCount++;
            }

            m_CardBoard = new MemCard[m_ColumnCount, m_RowCount]; 
            
            for (int row = 0; row < m_RowCount; row++)
            {
                for (int col = 0; col < m_ColumnCount; col++)
                {
                    // Cards fill the board row by row in list order; with 3 columns, card 7 lands
                    // at column 1, row 2.
                    int cardIndex = (row * m_ColumnCount) + col;
                    if (cardIndex < m_CardList.Count)
                        m_CardBoard[col, row] = m_CardList[cardIndex];
                }
            }
        }

        private void ShuffleCards()
        {
            // The layout group is disabled so it does not snap the cards back while they are
            // tweened away from their slots.
            m_Grid.enabled = false;

            List<Vector3> initialPositions = new List<Vector3>();

            foreach (MemCard card in m_CardList)
            {
                initialPositions.Add(card.transform.position);
                // Every card is stacked at the screen centre, tilted up to 15 degrees, except the
                // last one, which stays straight.
                card.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));

                if (card != m_CardList.Last())
                    card.transform.Rotate(new Vector3(0, 0, Random.Range(-15f, 15f)));
            }

            Sequence shuffleSeq = DOTween.Sequence();

            // After a 2 second pause, each card flies back to its slot and spins over 0.1 seconds
            // with a draw sound, one after another; 12 cards take 2 + 1.2 = 3.2 seconds.
            shuffleSeq.AppendInterval(2);

            for (int i = 0; i < m_CardList.Count; i++)
            {
                shuffleSeq.Append(m_CardList[i].MainRt.DOMove(initialPositions[i], 0.1f));
                shuffleSeq.Join(m_CardList[i].MainRt.DORotate(new Vector3(0, 0, 360), 0.1f, RotateMode.FastBeyond360));
                
                shuffleSeq.AppendCallback(() =>
                {
                    PlayClip(m_DrawCard);
                });
            }

            // Runs after the last card lands: it restores the layout, queues the first onboarding
            // step one second later through Invoke by method name, and enables play through Ready.
            shuffleSeq.AppendCallback(() =>
            {
                m_Grid.enabled = true;

                if (GStore.ShowOnBoarding && !FluxBaseStore<OnBoardingStore>.Instance.MemoryFirstOnBoardCompleted)
                    Invoke("ShowOnBoarding", 1);

                Ready = true;
            });

            shuffleSeq.Play();
        }

        /// <summary>
        /// The first tap just stores the card. The second tap blocks input, waits 0.7 seconds so
        /// both faces are seen, then either shakes and hides a mismatch or marks a match and
        /// restarts the hint timer.
        /// </summary>
        private IEnumerator DoProcessCard(MemCard newCard)
        {
            if (m_FirstCard != null)
            {
                m_SecondCard = newCard;

                m_Blocker.SetActive(true);

                if (m_FirstCard.ID != newCard.ID)
                {
                    yield return new WaitForSeconds(0.7f);

                    PlayClip(GStore.WrongClip);

                    m_FirstCard.Wrong(SHAKE_DURATION);
                    newCard.Wrong(SHAKE_DURATION);

                    yield return new WaitForSeconds(SHAKE_DURATION);

                    m_FirstCard.Hide();
                    newCard.Hide();

                    // A mismatch and a match each dispatch their own event through the dispatcher,
                    // for other listeners to handle.
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(new MEM_UNLOCK_FAILED());
                }
                else
                {
                    // Marks the match as in progress so a power picked during the waits spares
                    // these two cards.
                    m_ProcessingCorrectMatch = true;

                    yield return new WaitForSeconds(0.7f);

					PlayClip(GStore.MatchClip);

                    m_FirstCard.Correct(0.25f);
                    newCard.Correct(0.25f);

                    yield return new WaitForSeconds(0.5f);
                    
                    FluxDispatcher<SPDispatcher>.Instance.Dispatch(new MEM_UNLOCKED_CARD());

                    m_FirstCard = null;
                    m_SecondCard = null;
                    m_LastMatchTime = System.DateTime.Now;
                    if (!HasPowerActive)
                        m_Blocker.SetActive(false);
                    m_ProcessingCorrectMatch = false;
                }

                // Both branches end with no card held and the hint timer reset.
                m_FirstCard = null;
                m_SecondCard = null;
                m_LastMatchTime = System.DateTime.Now;
            }
            else
                m_FirstCard = newCard;

            // The blocker stays on while a power effect runs; that effect's end callback turns it
            // off.
            if (!HasPowerActive)
                m_Blocker.SetActive(false);
        }

        private void UpdatePowerSpawning()
        {
            // Stops spawning near the end, e.g. with 12 cards the limit is 12-4-1 = 7, so spawning
            // runs at 6 matched but not at 8.
            int matches = m_CardList.Count(c => c.IsMatched);
            if (matches >= m_CardList.Count - POWER_MIN_CARDS - 1) return;

            m_PowerUpTimer += Time.deltaTime;

            if (m_PowerUpTimer >= TIME_BETWEEN_POWERUPS)
            {
                SpawnPowerUp();
                m_PowerUpTimer = 0;
            }
        }

        private void SpawnPowerUp()
        {
            // Random.Range(0, 10) yields 0 to 9, so values 0 to 6 (70%) pick type value 2 and 7 to
            // 9 (30%) pick type value 1.
            MemGamePowerUp.PowerUpType type = (MemGamePowerUp.PowerUpType)(Random.Range(0, 10) <= 6 ? 2 : 1);

            m_CurrentPowerUp = PoolManager.Pools[POOL_POWERUPS].Spawn<MemGamePowerUp>(m_PowerUpPrefab);

            // Listeners are added on each spawn; picking up shows the collect effect, and both
            // pick-up and loss return the power-up to its pool.
            m_CurrentPowerUp.OnPickedUp.AddListener(p =>
            {
                PoolManager.Pools[POOL_EFFECTS].SpawnForDuration(m_PowerCollectedEffect, p.transform.position, Quaternion.identity, m_PowerCollectedEffect.main.duration);
                PoolManager.Pools[POOL_POWERUPS].Despawn(p);
            });

            m_CurrentPowerUp.OnLost.AddListener(p => 
            {
                PoolManager.Pools[POOL_POWERUPS].Despawn(p);
            });
            
            // Horizontal spawn position is random between the screen rect bounds scaled by 0.8.
            float posX = Random.Range(GStore.ScreenRect.min.x * .8f, GStore.ScreenRect.max.x * .8f);
            m_CurrentPowerUp.transform.position = new Vector3(posX, m_ScreenHeightOffset, 1);

            m_CurrentPowerUp.Initialize(GStore.PowerUpSprite, GStore.PowerUpBackSprite, type, GStore.PowerUpSize, GStore.PowerUpBackSize);
        }

        private void ActivatePower(MemGamePowerUp.PowerUpType pType)
        {
            int matches = m_CardList.Count(c => c.IsMatched);
            // With every card matched, the timer is set to float.MinValue so the power-up interval
            // is never reached again, and the power is ignored.
            if (matches == m_CardList.Count)
            {
                m_PowerUpTimer = float.MinValue;
                return;
            }
            
            HasPowerActive = true;

            m_Blocker.SetActive(true);

            PlayClip(m_PowerCollected);

            HideHint();

            // With no correct match pending, every unmatched card is turned back and any
            // comparison coroutine is stopped, so the selection is cleared by hand.
            if (!m_ProcessingCorrectMatch)
            {
                // Reset every unmatched card
                foreach (MemCard c in m_CardList)
                {
                    if (!c.IsMatched)
                        c.ResetCard();
                }

                if (m_ProcessCardsCourotine != null)
                {
                    StopCoroutine(m_ProcessCardsCourotine);

                    m_FirstCard = null;
                    m_SecondCard = null;
                }
            }
            else
            {
                // Reset whatever's left
                foreach (MemCard c in m_CardList)
                {
                    // A correct match is still in its waits, so its two cards keep their state and
                    // the coroutine finishes them.
                    if (!c.IsMatched && c != m_FirstCard && c != m_SecondCard)
                        c.ResetCard();
                }
            }

            // Only these two types are handled; any other value sets the power flags and blocker
            // without a matching effect clearing them.
            switch (pType)
            {
                case MemGamePowerUp.PowerUpType.RevealCards:
                        {
                            FlipCardSequence();
                        }
                    break;
                case MemGamePowerUp.PowerUpType.RevealPair:
                        {
                            FlipCardPair();
                        }
                    break;
            }
        }

        private void FlipCardSequence()
        {
            // We'll find the axis with more cards available

            List<FindResult> results = new List<FindResult>();

            // Scores every row, then every column, by the number of unmatched cards, skipping
            // empty cells.
            for (int i = 0; i < m_RowCount; i++)
            {
                FindResult result = new FindResult
                {
                    Column = false,
                    Index = i,
                    Count = 0
                };

                for (int j = 0; j < m_ColumnCount; j++)
                {
                    if (m_CardBoard[j, i] != null && !m_CardBoard[j, i].IsMatched)
                    {
                        result.Count++;
                    }
                }

                results.Add(result);
            }

            for (int i = 0; i < m_ColumnCount; i++)
            {
                FindResult result = new FindResult
                {
                    Column = true,
                    Index = i,
                    Count = 0
                };

                for (int j = 0; j < m_RowCount; j++)
                {
                    if (m_CardBoard[i, j] != null && !m_CardBoard[i, j].IsMatched)
                    {
                        result.Count++;
                    }
                }

                results.Add(result);
            }

            // OrderByDescending is a stable sort, so on ties the earliest entry wins: rows come
            // before columns, and a lower index before a higher one.
            FindResult f = results.OrderByDescending(item => item.Count).First();
            List<MemCard> cardsList = new List<MemCard>();

            if (f.Column)
            {
                for (int i = 0; i < m_RowCount; i++)
                {
                    if (m_CardBoard[f.Index, i] == null || m_CardBoard[f.Index, i].IsMatched) continue;

                    cardsList.Add(m_CardBoard[f.Index, i]);
                }
            }
            else
            {
                for (int i = 0; i < m_ColumnCount; i++)
                {
                    if (m_CardBoard[i, f.Index] == null || m_CardBoard[i, f.Index].IsMatched) continue;

                    cardsList.Add(m_CardBoard[i, f.Index]);
                }
            }

            // The best line has at least one unmatched card whenever any card is unmatched, which
            // ActivatePower checks before calling this.
            if (cardsList.Count <= 0) return;
            
            PlayClip(m_PowerSequence);

            m_TrailEffect.gameObject.SetActive(true);

            // The trail travels from the first to the last revealed card in 0.32 seconds per card,
            // e.g. 3 cards take 0.96 seconds.
            float time = cardsList.Count * 0.32f;
            
            m_TrailEffect.transform.position = cardsList[0].transform.position;

            m_TrailEffect.Play();
            m_TrailEffect.transform.DOMove(cardsList[cardsList.Count - 1].transform.position, time).OnComplete(() =>
            {
                m_TrailEffect.Stop();
                m_TrailEffect.gameObject.SetActive(false);
            });

            // Cards turn face up one by one, 0.3 seconds apart.
            Sequence showSeq = DOTween.Sequence();

            foreach (MemCard rt in cardsList)
            {
                showSeq.AppendCallback(rt.Show);
                showSeq.AppendInterval(0.3f);
            }

            showSeq.Play();

            Sequence seq = DOTween.Sequence();

            // All the revealed cards hide together after 0.25 seconds per card plus the reveal
            // time, e.g. 3 cards at 2.5 seconds hide after 3.25 seconds, which also ends the power
            // and releases input.
            seq.AppendInterval(cardsList.Count * 0.25f + m_ShowTime);
            
            seq.AppendCallback(() => 
            {
                foreach (MemCard rt in cardsList)
                {
                    rt.Hide();
                }

                HasPowerActive = false;
                m_Blocker.SetActive(false);
            });

            seq.Play();
        }

        private void FlipCardPair()
        {
            // Get a card that's face down, and pair it

            MemCard firstCard;

            // A face-up pair still being matched may be the only unmatched cards left, so the
            // power ends here when no card is face down.
            if (!m_CardList.Any(c => c.IsFaceDown))
            {
                HasPowerActive = false;
                // The blocker stays on if a correct match is still waiting, since that coroutine
                // releases it.
                if (!m_ProcessingCorrectMatch)
                    m_Blocker.SetActive(false);
                return;
            }

            // Loops until it finds a face-down card, which the check above ensures exists.
            do
            {
                firstCard = m_CardList[Random.Range(0, m_CardList.Count)];
            }
            while (!firstCard.IsFaceDown);
            
            MemCard secondCard = null;

            foreach (MemCard c in m_CardList)
            {
                // The scan keeps the last card with the same pair ID; LoadAssets gives each ID to
                // exactly two cards.
                if (c.ID == firstCard.ID && c != firstCard)
                    secondCard = c;
            }

            if (secondCard == null) return;

            PlayClip(m_PowerPair);

            firstCard.Show();
            secondCard.Show();

            PoolManager.Pools[POOL_EFFECTS].SpawnForDuration(m_PairEffect, firstCard.transform.position, Quaternion.identity, m_PairEffect.main.duration);
            PoolManager.Pools[POOL_EFFECTS].SpawnForDuration(m_PairEffect, secondCard.transform.position, Quaternion.identity, m_PairEffect.main.duration);

            Sequence seq = DOTween.Sequence();

            // Both cards stay face up for the reveal time, then hide; the power ends and input is
            // released.
            seq.AppendInterval(m_ShowTime);

            seq.AppendCallback(() =>
            {
                firstCard.Hide();
                secondCard.Hide();

                HasPowerActive = false;
                m_Blocker.SetActive(false);
            });

            seq.Play();
        }

        /// <summary>
        /// After 14 seconds without a reset, a face-up unmatched card restarts the timer instead of
        /// showing a hint, so hints only appear when nothing is turned.
        /// </summary>
        private void UpdateHint()
        {
            if (!Ready) return;

            if ((System.DateTime.Now - m_LastMatchTime).TotalSeconds > HINT_INTERVAL && !m_HintShowing)
            {
                bool atLeastOneFaceUp = m_CardList.Any(c => !c.IsFaceDown && !c.IsMatched);

                if (atLeastOneFaceUp)
                {
                    m_LastMatchTime = System.DateTime.Now;
                }
                else
                    ShowHint();
            }
        }

        /// <summary>
        /// Marks the first face-down card in list order and its partner; the hint stays until
        /// HideHint runs on the next tap or power.
        /// </summary>
        private void ShowHint()
        {
            MemCard first = m_CardList.First(c => c.IsFaceDown);
            MemCard second = m_CardList.First(c => c.ID == first.ID && c != first);

            m_HintFirst.gameObject.SetActive(true);
            m_HintSecond.gameObject.SetActive(true);

            m_HintFirst.transform.position = first.transform.position;
            m_HintSecond.transform.position = second.transform.position;

            m_HintShowing = true;
        }

        private void HideHint()
        {
            m_HintFirst.gameObject.SetActive(false);
            m_HintSecond.gameObject.SetActive(false);

            // Hiding a hint also restarts the hint timer, so the next hint needs another 14 idle
            // seconds.
            m_LastMatchTime = System.DateTime.Now;
            m_HintShowing = false;
        }

        private void PlayClip(AudioClip clip)
        {
            // m_AudioSource is only assigned in LoadAssets, so clips requested before that are
            // skipped.
            if (clip == null || m_AudioSource == null) return;

            m_AudioSource.PlayOneShot(clip);
        }

        /// <summary>
        /// Called through Invoke by name from ShuffleCards; the Refresh handler later points at
        /// this card's partner.
        /// </summary>
        private void ShowOnBoarding()
        {
            OnBoardingControl.Instance.ShowClickHoverUiElement(m_CardList[0].FocusedRt);
        }

        #endregion
    }
}

/*
 * Builds the block grid for an Arkanoid round, drops power-ups on a timer, and turns block
 * destruction into store actions. When the store reports its assets loaded, LoadAssets fills rows
 * of pooled blocks across the screen and dispatches the count of destructible blocks. Each block
 * calls OnBlockDestroyed, which lowers that count and dispatches AK_BLOCKS_CLEARED at zero.
 * Power-up spawning starts on the first paddle-drag event and stops when the game ends. Lost balls
 * push the drop timer back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluxUnity;
using PoolingSystem;
using UnityEngine;

namespace StoryPlayer.Arkanoid
{
    /// <summary>
    /// The negative order runs this component's Start and Update before those of default-order
    /// scripts.
    /// </summary>
    [DefaultExecutionOrder(-300)]
    public class ArkanoidTableRenderer : FluxBaseRenderer
    {
        [SerializeField] private ArkanoidBlock m_BlockPrefab;
        [SerializeField] private ArkanoidPowerUp m_PowerUpPrefab;
        [SerializeField] private Transform m_RecycleBin;
        [SerializeField] private ParticleSystem m_BlockDestroyedEffect;
        [SerializeField] private ParticleSystem m_PowerCollectedEffect;

        [SerializeField] private AudioClip m_PowerUpPickupClip;

        private ArkanoidStore m_GStore;

        private int m_Columns;
        private int m_NumBlocks;

        private float m_ScreenWidth, m_ScreenHeight;
        private float m_ScaleMultiplier;
        private float m_ScreenHeightOffset;
        private ArkanoidPowerUp m_CurrentPowerUp;
        private float m_PowerUpTimer;
        private bool m_Spawning;
        private bool m_UseIndestructibleBlocks;

        private int m_IndestructibleBlocksCount;
        private int m_EmptyBlocksCount;
        private bool m_Unregistered;
        const float HEIGHT_OFFSET_PERCENTAGE = 0.75f;
        const int MAX_NUM_ROWS = 2;
        const string POOL_EFFECTS = "Effects";
        const string POOL_POWERUPS = "PowerUps";
        const string POOL_BLOCKS = "Blocks";        

        private void Start()
        {
            m_GStore = FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance;
            m_GStore.RegisterObserver(this);

            // If the store loaded assets before this renderer registered, the ArkanoidAssetsLoaded
            // event was missed, so the phase check loads them here.
            if (m_GStore.GameState >= MiniGameState.Initializing) LoadAssets();
        }

        private void OnDestroy()
        {
            // The flag makes sure the renderer unregisters from the store only once.
            if (!m_Unregistered)
            {
                m_Unregistered = true;
                if (m_GStore != null) m_GStore.UnregisterObserver(this);
            }
        }

        private void Update()
        {
            if (m_Spawning) UpdatePowerSpawning();
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is ArkanoidAssetsLoaded)
            {
                LoadAssets();
            }
            else if (refreshEvent is ArkanoidGameEnded)
            {
                StartCoroutine(DelayedEndClip(((ArkanoidGameEnded)refreshEvent).Victory));
                m_Spawning = false;
            }
            else if (refreshEvent is ArkanoidPickedPower)
            {
                m_GStore.PlayOneShot(m_PowerUpPickupClip);
            }
            else if (refreshEvent is ArkanoidPaddleDrag)
            {
                m_Spawning = true;
            }
            else if(refreshEvent is ArkanoidAddNewBall)
            {
                // Delays the next drop by 3 seconds after a lost ball; the timer may go below
                // zero.
                m_PowerUpTimer -= 3;
            }
        }

        void LoadAssets()
        {
            // Seeding from the current time makes the layout differ between runs.
            UnityEngine.Random.InitState(DateTime.Now.GetHashCode());

            PoolManager.CreatePool(POOL_POWERUPS, m_PowerUpPrefab.gameObject, 2, false, 0, m_RecycleBin);
            PoolManager.CreatePoolOptionsContainer(PoolManager.GetPool(POOL_EFFECTS), m_BlockDestroyedEffect.gameObject, 2, false, 0);

            if (m_GStore.PowerUpPickupClip != null) m_PowerUpPickupClip = m_GStore.PowerUpPickupClip;

            // Indestructible blocks are considered only when BlockList holds one and the store
            // allows at least one.
            m_UseIndestructibleBlocks = m_GStore.BlockList.Count(b => b.Indestructible) > 0 && m_GStore.MaxNumberIndestructibleBlocks > 0;

            m_ScreenHeightOffset = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height * HEIGHT_OFFSET_PERCENTAGE, 0)).y;

            m_NumBlocks = 0;
            // Starting at half an interval makes the first drop come sooner: an interval of 10
            // gives the first drop after 5 seconds.
            m_PowerUpTimer = m_GStore.TimeBetweenPowerUpDrops / 2;

            // The first entry's sprite sets the scale for every block, whatever sprite each block
            // gets.
            Sprite refSprite = m_GStore.BlockList[0].BlockImage;

            // A difficulty value of 1 and block height 0.5 give 3 / 0.5 = 6 rows. The loop runs
            // while i < numRows, so a fractional count such as 3.75 gives 4 rows.
            float numRows = (2 + (int)m_GStore.Difficulty) / m_GStore.BlockSize.y;
            // The scale makes the sprite's world size equal BlockSize. A 128-pixel-wide sprite at
            // 100 pixels per unit is 1.28 units wide, so BlockSize.x 1 gives scaleX ≈ 0.78.
            float scaleX = m_GStore.BlockSize.x / (refSprite.rect.width / refSprite.pixelsPerUnit);
            float scaleY = m_GStore.BlockSize.y / (refSprite.rect.height / refSprite.pixelsPerUnit);
            Vector2 scale = new Vector2(scaleX, scaleY);

            // Twice the truncated right edge equals the width when the camera is centred on x = 0.
            // A right edge of 5.6 truncates to 5, giving 10 columns of width 1.
            int numColumns = (int)((int)m_GStore.ScreenRect.xMax * 2 / m_GStore.BlockSize.x);

            float yPosition = m_ScreenHeightOffset - m_GStore.BlockSize.y * 0.5f;
            float xPosition = 0f;

            var nonIndestructibleList = m_GStore.BlockList.Where(b => b.Indestructible == false).ToList();

            PoolManager.CreatePool(POOL_BLOCKS, m_BlockPrefab.gameObject, (int)numRows * numColumns, false, 0, m_RecycleBin);

            for (int i = 0; i < numRows; i++, yPosition -= m_GStore.BlockSize.y)
            {
                xPosition = (int)m_GStore.ScreenRect.xMin + m_GStore.BlockSize.x * 0.5f;

                for (int y = 0; y < numColumns; y++, xPosition += m_GStore.BlockSize.x)
                {
                    var blockInfo = GetRandomBlock(nonIndestructibleList);
                    // A null block leaves the cell empty, and the empty cell counts toward
                    // MaxNumberEmptyBlocks.
                    if (blockInfo == null)
                    {
                        m_EmptyBlocksCount++;                        
                        continue;
                    }

                    ArkanoidBlock obj = PoolManager.Pools[POOL_BLOCKS].Spawn<ArkanoidBlock>(m_BlockPrefab);
                    obj.transform.SetParent(transform, false);
                    obj.transform.localPosition = new Vector3(xPosition, yPosition, 0);
                    obj.transform.localScale = scale;
                    obj.Initialize(this, blockInfo);

                    // Only destructible blocks count toward m_NumBlocks, so indestructible ones
                    // never hold up the clear.
                    if (blockInfo.Indestructible) m_IndestructibleBlocksCount++;
                    else m_NumBlocks++;
                }
            }

            FluxDispatcher<SPDispatcher>.Instance.Dispatch(new AK_GENERATED_BLOCKS()
            {
                NumBlocks = m_NumBlocks
            });
        }

        /// <summary>
        /// A block calls this when it is destroyed. It plays the effect at the block's position,
        /// returns the block to its pool and sends the score action. After the last destructible
        /// block it also dispatches AK_BLOCKS_CLEARED.
        /// </summary>
        public void OnBlockDestroyed(ArkanoidBlock aBlock)
        {
            ParticleSystem effect = PoolManager.Pools[POOL_EFFECTS].SpawnForDuration<ParticleSystem>(m_BlockDestroyedEffect, m_BlockDestroyedEffect.main.duration);

            effect.transform.position = aBlock.transform.position;
            effect.Play();

            PoolManager.Pools[POOL_BLOCKS].Despawn(aBlock, 0f);

            FluxDispatcher<SPDispatcher>.Instance.Dispatch(new AK_BLOCK_DESTROYED());

            m_NumBlocks--;

            if(m_NumBlocks == 0) FluxDispatcher<SPDispatcher>.Instance.Dispatch(new AK_BLOCKS_CLEARED());
            m_GStore.PlayOneShot(m_GStore.BlockDestroyedClip);            
        }

        /// <summary>
        /// Advances only while the game is Playing. The timer resets to zero after each spawn, so
        /// later drops come every TimeBetweenPowerUpDrops seconds.
        /// </summary>
        void UpdatePowerSpawning()
        {
            if (m_GStore.GameState != MiniGameState.Playing) return;

            m_PowerUpTimer += Time.deltaTime;

            if (m_PowerUpTimer >= m_GStore.TimeBetweenPowerUpDrops)
            {
                SpawnPowerUp();
                m_PowerUpTimer = 0;
            }
        }

        void SpawnPowerUp()
        {
            // The integer Random.Range excludes its upper bound, so the type value is 1 or 2.
            PowerUpType type = (PowerUpType)UnityEngine.Random.Range(1, 3);

            m_CurrentPowerUp = PoolManager.Pools[POOL_POWERUPS].Spawn<ArkanoidPowerUp>(m_PowerUpPrefab);

            // A picked-up power-up shows the collection effect before returning to its pool; a
            // lost one returns to its pool without an effect.
            m_CurrentPowerUp.OnPickedUp.AddListener((p) => {
                PoolManager.Pools[POOL_EFFECTS].SpawnForDuration<ParticleSystem>(m_PowerCollectedEffect, p.transform.position, Quaternion.identity, m_PowerCollectedEffect.main.duration);
                PoolManager.Pools[POOL_POWERUPS].Despawn(p.gameObject, 0f);
            });

            m_CurrentPowerUp.OnLost.AddListener((p) => {
                PoolManager.Pools[POOL_POWERUPS].Despawn(p, 0f);
            });

            // x is random across the screen with a 0.2 margin on each side, y is on the 75% line,
            // and z is 1.
            m_CurrentPowerUp.transform.position = new Vector3(
                UnityEngine.Random.Range(m_GStore.ScreenRect.min.x + 0.2f, m_GStore.ScreenRect.max.x - 0.2f),
                m_ScreenHeightOffset,
                1
            );

            // The screen's bottom edge is passed as ScreenRect.y plus its negative height.
            m_CurrentPowerUp.Initialize(transform, m_GStore.PowerUpSize, m_GStore.PowerUpBackSize, m_GStore.ScreenRect.y + m_GStore.ScreenRect.height, m_GStore.PowerUpSprite, m_GStore.BackPowerUpSprite, type);
        }

        ArkanoidBlockInfo GetRandomBlock(List<ArkanoidBlockInfo> withoutIndestructiblesList)
        {
            // Random.Range(0, 5) gives 0 to 4, so it equals 2 one time in five; this only applies
            // while the empty-cell count is below its maximum.
            if(m_GStore.MaxNumberEmptyBlocks > 0 && m_EmptyBlocksCount < m_GStore.MaxNumberEmptyBlocks && UnityEngine.Random.Range(0, 5) == 2)
                return null;

            // The full list, indestructible blocks included, is used only while their count is
            // below the maximum; after that only destructible blocks are drawn.
            var collection = 
                m_UseIndestructibleBlocks && 
                m_IndestructibleBlocksCount < m_GStore.MaxNumberIndestructibleBlocks ? 
                    m_GStore.BlockList : withoutIndestructiblesList;

            var randIndex = UnityEngine.Random.Range(0, collection.Count);
            return collection[randIndex];
        }

        /// <summary>
        /// Waits one second after the end event. On a win the store already delays that event by a
        /// second, so the victory clip sounds about two seconds after the clear.
        /// </summary>
        IEnumerator DelayedEndClip(bool victory)
        {
            yield return new WaitForSeconds(1);

            m_GStore.PlayOneShot(victory ? m_GStore.VictoryClip : m_GStore.DefeatClip);
        }
    }
}

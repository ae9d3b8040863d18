/*
 * Spawns bubbles at random along the bottom of this rect while the shared WakaBubbleStore reports
 * Playing, and spawns star bubbles on request. Start must run first: it fetches the store,
 * registers this renderer as its observer and caches the Recycler and RectTransform that Update
 * and ResetBubble rely on. Update picks a prefab by chance, the Recycler supplies the instance,
 * and ResetBubble parents and positions it.
 */
using System;
using DG.Tweening;
using FluxUnity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PeldaNor
{
    public class WakaBubleRenderer : FluxBaseRenderer
    {
        public WakaBubble BubblePrefab;
        public WakaStarBubble StarBubblePrefab;
        public WakaAirBubble AirBubblePrefab;
        public WakaVortexBubble VortexBubblePrefab;
        public float SpawnHorizontalPadding = 150f;
        private WakaBubbleStore m_Store;
        private bool m_Uregistered;
        /// <summary>
        /// Starts at DateTime's default value, so the first Playing frame spawns at once;
        /// wall-clock time is used, so Unity's timeScale has no effect.
        /// </summary>
        private DateTime m_LastBubbleTime;
        private Recycler m_Recycler;
        private RectTransform m_RectTransform;

        private void Start()
        {
            DG.Tweening.DOTween.Init(true, false, LogBehaviour.Verbose);
            m_Store = FluxBaseMonoBehaviourStore<WakaBubbleStore>.Instance;
            m_Store.RegisterObserver(this);

            m_Recycler = GetComponent<Recycler>();
            m_RectTransform = GetComponent<RectTransform>();
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
        }

        private void Update()
        {
            if (m_Store.GameState == WakaGameState.Playing)
            {
                // Spawn interval in seconds: Speed 1 gives 2, Speed 4 gives 0.5, and Speed 0.5
                // gives 4, clamped to 2.
                var deltaTime = Mathf.Clamp(2 / m_Store.Speed, 0.5f, 2);
                if (DateTime.Now - m_LastBubbleTime > TimeSpan.FromSeconds(deltaTime))
                {
                    m_LastBubbleTime = DateTime.Now;

                    // Range(0, 10) yields 0 to 9, so this is 70% regular; the second roll (4 of
                    // 10) splits the other 30% into 12% air and 18% vortex.
                    if (Random.Range(0, 10) > 2)
                    {
                        var bubble = m_Recycler.Create(BubblePrefab) as WakaBubble;
                        ResetBubble(bubble);
                    }
                    else if (Random.Range(0, 10) > 5)
                    {
                        var bubble = m_Recycler.Create(AirBubblePrefab) as WakaAirBubble;
                        ResetBubble(bubble);
                    }
                    else
                    {
                        var bubble = m_Recycler.Create(VortexBubblePrefab) as WakaVortexBubble;
                        ResetBubble(bubble);
                    }
                }
            }
        }

        /// <summary>
        /// Star bubbles come only from this call, never from the timed spawns in Update.
        /// </summary>
        public void CreateStar()
        {
            var star = m_Recycler.Create(StarBubblePrefab) as WakaStarBubble;
            ResetBubble(star);
        }

        private void ResetBubble(BaseWakaBubble wBubble)
        {
            // False keeps the prefab's local layout instead of its world position.
            wBubble.gameObject.transform.SetParent(transform, false);

            var pos = new Vector2
            {
                y = -55,
                x = Random.Range(SpawnHorizontalPadding, m_RectTransform.rect.width - SpawnHorizontalPadding)
            };
            wBubble.Initialize(m_Recycler, pos, m_RectTransform.rect.height + 55);
        }

        private void OnDestroy()
        {
            // The flag keeps a repeated OnDestroy from unregistering twice.
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                if (m_Store != null) m_Store.UnregisterObserver(this);
            }
        }
    }
}

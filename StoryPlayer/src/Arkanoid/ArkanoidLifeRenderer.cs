/*
 * Shows one life icon per remaining life in the Arkanoid store and switches icons on or off as
 * lives change. It registers with the store in Start and builds the icons at once if assets are
 * already loading or loaded; otherwise it waits for ArkanoidAssetsLoaded. Later
 * ArkanoidLifeChanged events only toggle the existing icons, so the number of icons is fixed when
 * assets load.
 */
using UnityEngine;
using FluxUnity;
using System.Collections.Generic;

using PoolingSystem;

namespace StoryPlayer.Arkanoid
{
    [DefaultExecutionOrder(-300)]
    public class ArkanoidLifeRenderer : FluxBaseRenderer
    {
        [SerializeField]
        private ArkanoidLifeImage m_HealthPrefab;

        [SerializeField]
        private Transform m_RecycleBin;

        private List<ArkanoidLifeImage> m_LifeList;

        private ArkanoidStore m_ArkanoidStore;

        /// <summary>
        /// Guards OnDestroy so the observer is unregistered at most once.
        /// </summary>
        private bool m_Unregistered;

        // Use this for initialization
        void Start()
        {
            m_ArkanoidStore = FluxBaseMonoBehaviourStore<ArkanoidStore>.Instance;
            m_ArkanoidStore.RegisterObserver(this);

            if (m_ArkanoidStore.GameState >= MiniGameState.LoadingAssets)
                LoadAssets();
        }

        void OnDestroy()
        {

            if (!m_Unregistered)
            {
                m_Unregistered = true;
                if (m_ArkanoidStore != null)
                    m_ArkanoidStore.UnregisterObserver(this);
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is ArkanoidAssetsLoaded)
            {
                LoadAssets();
            }
            else if (refreshEvent is ArkanoidLifeChanged)
            {
                UpdateLives();
            }
        }

        private void LoadAssets()
        {
            // With no lives at load time the whole display is hidden before any icon is created.
            if (m_ArkanoidStore.CurrentLives <= 0)
            {
                gameObject.SetActive(false);
                return;
            }

            m_LifeList = new List<ArkanoidLifeImage>();

            PoolManager.CreatePool("UI", m_HealthPrefab.gameObject, 5, false, 0, m_RecycleBin);

            for (int i = 0; i < m_ArkanoidStore.CurrentLives; i++)
            {
                ArkanoidLifeImage l = PoolManager.Pools["UI"].Spawn<ArkanoidLifeImage>(m_HealthPrefab);
                l.transform.SetParent(transform, false);

                l.SetData(m_ArkanoidStore.LifeOn, m_ArkanoidStore.LifeOff, true);

                m_LifeList.Add(l);
            }
        }

        private void UpdateLives()
        {
            if (m_LifeList == null)
                return;

            // j is the 1-based icon number: with 3 lives left and 5 icons, icons 1 to 3 stay on
            // and icons 4 and 5 go off.
            for (int i = 0, j = 1; i < m_LifeList.Count; i++, j++)
            {
                m_LifeList[i].Toggle(j <= m_ArkanoidStore.CurrentLives);
            }
        }

    }
}

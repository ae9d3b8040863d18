using DG.Tweening;
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    /// <summary>
    /// Loops tutorial pictures for the current level until Close. It cycles through every sprite of
    /// each matching entry, 2 s each, wrapping across entries.
    /// </summary>
    public class OnBoardingRenderer : FluxBaseRenderer
    {
        public GameObject Root;
        public Image m_Image;
        public Animator BAnimator;

        private bool m_OnBoardingShown;
        private BubblezorStore m_Store;
        private bool m_Uregistered;

        private bool m_Close;

        private void Start()
        {
            m_Store = FluxBaseMonoBehaviourStore<BubblezorStore>.Instance;
            m_Store.RegisterObserver(this);

            Root.SetActive(false);
        }


        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// As renderer, this function is called whenever something needs to be refreshed.
        /// </summary>
        /// <param name="refreshEvent">If NULL, it's a request to refresh all; otherwise it's a specific event sent by the associated store.</param>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is BubbleGameStartEvent)
            {
                var ls = m_Store.OnBoardingList.FindAll(x => x.Level == m_Store.ProgressLevel);

                m_Close = false;
                // No coroutine starts when no onboarding entry matches the level.
                if (ls.Count > 0)
                    StartCoroutine(ShowOnBoarding(ls));
            }
        }
        public IEnumerator ShowOnBoarding(List<BubbleOnboardingLevel> list)
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_BUBBLE_ONBOARDING_START());

            Root.SetActive(true);
            BAnimator.SetTrigger("Hidden");

            var lDX = 0;
            var sDX = 0;
            while (!m_Close)
            {
                // Each entry needs at least one sprite, or the index goes out of range.
                m_Image.sprite = list[lDX].OnBoardingSpriteList[sDX++];
                yield return new WaitForSeconds(2);
                if(sDX == list[lDX].OnBoardingSpriteList.Count)
                {
                    sDX = 0;
                    lDX = (lDX + 1) % list.Count;
                }
            }
        }

        public void Close()
        {
            if (m_Close)
                return;

            m_Close = true;
            BAnimator.SetTrigger("Hidden");
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_BUBBLE_ONBOARDING_END());

        }

        /// <summary>
        /// Called by Unity when the game object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                if (m_Store != null)
                {
                    m_Store.UnregisterObserver(this);
                }
            }
        }
    }
}

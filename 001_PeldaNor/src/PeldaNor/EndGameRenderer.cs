/*
 * Shows the end-of-game panel when the store reports the game over, displaying the surprise image
 * and a star animation picked by the unlocked star count. If stars were gained, it waits, brings
 * in the avatar frame and sends one star per second from the panel's star slots. The last star's
 * callback closes the panel, which hides it after an animation and closes external content. Close
 * runs at most once.
 */
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class EndGameRenderer : FluxBaseRenderer
    {
        public GameObject Root;
        public Image SupriseImage;
        public Animator VicAnimator;
        public Button ExitButton;

        /// <summary>
        /// Screen positions of the star slots, indexed by star number from zero.
        /// </summary>
        public List<RectTransform> StarRects;

        private bool m_OnBoardingShown;
        private BubblezorStore m_Store;
        private bool m_Uregistered;

        private int m_StarsGained;

        /// <summary>
        /// Makes Close run only once, whether reached through the last star or the exit button.
        /// </summary>
        private bool m_Clicked;

        private void Start()
        {
            m_Store = FluxBaseMonoBehaviourStore<BubblezorStore>.Instance;
            m_Store.RegisterObserver(this);

            Root.SetActive(false);
            ExitButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// As renderer, this function is called whenever something needs to be refreshed.
        /// </summary>
        /// <param name="refreshEvent">If NULL, it's a request to refresh all; otherwise it's a specific event sent by the associated store.</param>
        public override void Refresh(IFluxEvent refreshEvent)
        {
            if (refreshEvent is BubbleGameEndEvent)
            {
                m_StarsGained = (refreshEvent as BubbleGameEndEvent).StarsGained;
                Root.SetActive(true);

                ImageHelper.LoadSpriteIntoImage(SupriseImage, m_Store.SurpriseItem.imageDetail, null);

                // Trigger name is the unlocked count plus "star", for example "3star" for three
                // unlocked stars.
                VicAnimator.SetTrigger(m_Store.SurpriseProgress.UnlockedStars + "star");

                if (m_StarsGained > 0)
                {
                    StartCoroutine(AddStars(m_StarsGained));
                }
                else
                {
                    // With no stars gained, the exit button is the only way out.
                    ExitButton.gameObject.SetActive(true);
                }
            }
        }


        private IEnumerator AddStars(int value)
        {
            // Waits one second per gained star before showing the avatar frame.
            yield return new WaitForSeconds(value);
            var routine = this.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance());
            yield return routine.coroutine;

            AssetSingleton<AvatarFrameRenderer>.Instance.Show(CornerSlideType.UpperLeftHorizontal, Vector2.zero, () =>
            {
                StartCoroutine(SendStars(value));
            },false, 1.5f);
        }

        public IEnumerator SendStars(int value)
        {
            // UnlockedStars already includes the gained stars; for example 5 unlocked and 2 gained
            // send from StarRects[3] and StarRects[4].
            var start = m_Store.SurpriseProgress.UnlockedStars - value;

            for (int index = 0; index < value; index++, start++)
            {
                Vector3 rPos = StarRects[start].position;

                // Only the last star's callback hides the frame after one second and closes the
                // panel.
                if (index == (value - 1))
                {
                    AssetSingleton<AvatarFrameRenderer>.Instance.IncrementStars(1, StarSource.SurpriseryGame, rPos, () =>
                    {
                        AssetSingleton<AvatarFrameRenderer>.Instance.Invoke("Hide", 1);
                        Close();
                    });
                }
                else
                {
                    AssetSingleton<AvatarFrameRenderer>.Instance.IncrementStars(1, StarSource.SurpriseryGame, rPos, () =>
                    { });
                }

                yield return new WaitForSeconds(1f);
            }
        }

        public void Close()
        {
            if (m_Clicked)
                return;

            m_Clicked = true;

            // The 2.2-second wait in WaitForClose lets the hide animation play before the root is
            // deactivated.
            VicAnimator.SetTrigger("Hidden");
            StartCoroutine(WaitForClose());
            if (AssetSingleton<AvatarFrameRenderer>.Instance != null)
                AssetSingleton<AvatarFrameRenderer>.Instance.Save();
        }

        private IEnumerator WaitForClose()
        {
            yield return new WaitForSeconds(2.2f);
            Root.SetActive(false);

            ContentManager.CloseExternalContent();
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

/*
 * Enlarged preview of a surprise picked from a grid cell. Open jumps the view to the cell's
 * RootPosition, loads the artwork and picks random box and surprise animations. It then tweens the
 * view to its stored resting position over one second. When that tween finishes, Active turns
 * true, the stars animate, the play controls appear and an idle animation loop begins.
 * PlayContent, PlaySurpriseGame and Close all do nothing until Active is set. Close tweens back to
 * the cell and then dispatches MK_SUP_CLOSE_ITEM, and it may show a register prompt or an app
 * rater, throttled by a cooldown shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using FluxUnity;

using DG.Tweening;

using Random = UnityEngine.Random;

namespace PeldaNor
{
    public class SurpriseItemView : MonoBehaviour
    {
        public bool Active { get; private set; }
        public RectTransform RTransform;
        public Animator BoxAnimator;
        public Animator SupriseAnimator;
        public Image SupriseImage;
        public Button[] PlayButtons;
        public Button PlayContentButton;
        public GameObject PlayContentContainer;
        public GameObject PlayButtonsContainer;
        public GameObject BlockPanel;


        /// <summary>
        /// False before the first Open, because m_Item is still null then.
        /// </summary>
        public bool IsContentLink => m_Item != null && m_Item.Item.IsLinkedToContent;


        public List<Animator> StarList;

        /// <summary>
        /// The view's layout position, captured on the first Open only; every later Open tweens
        /// back to this resting spot.
        /// </summary>
        private Vector3? m_StartPos;
        private SupSelectedItem m_Item;
        private SurpriseProgress m_SProgress;
        /// <summary>
        /// Set only when ManageStars plays a fresh unlock; Close shows a popup only when it is
        /// true.
        /// </summary>
        private bool m_CanShowPopup;
        /// <summary>
        /// Static, so the 2.5-minute popup cooldown is shared by all instances; its default value
        /// lets the first check pass.
        /// </summary>
        private static DateTime s_LastPopTime;

        public void Open(SupSelectedItem sItem)
        {

            // Must be assigned before ActivatePlayButtons, which reads m_Item.Item.
            m_Item = sItem;
            
            SupriseImage.enabled = false;
            m_SProgress = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.GetSurpriseProgress(sItem.Item.id);

            // The star loops use exactly three entries, so StarList needs at least three
            // animators.
            for (var i = 0; i < 3; i++)
            {
                StarList[i].gameObject.SetActive(false);
            }

            if (m_StartPos == null)
                m_StartPos = RTransform.position;

            ActivatePlayButtons(false);

            var isContentLink = m_Item.Item.IsLinkedToContent;

            PlayButtonsContainer.SetActive(!isContentLink);
            PlayContentContainer.SetActive(isContentLink);

            RTransform.position = sItem.RootPosition;
            // The image stays disabled until one of the loads that has a callback completes.
            ImageHelper.LoadSpriteIntoImage(SupriseImage, sItem.Item.imageDetail, null, SpriteMeshType.FullRect, () =>
            {
                SupriseImage.enabled = true;
            });

            ImageHelper.LoadSpriteIntoImage(SupriseImage, sItem.Item.image, null, SpriteMeshType.FullRect, () =>
            {
                SupriseImage.enabled = true;
            });
            ImageHelper.LoadSpriteIntoImage(SupriseImage, sItem.Item.imageDetail, null, SpriteMeshType.FullRect, null);

            Active = false;
            // BlockPanel stays on from here until Close's return tween finishes, and Active stays
            // false until the tween below completes.
            BlockPanel.SetActive(true);

            SelectAnimation();

            // Stars, play buttons and the idle loop start only when this 1-second tween finishes,
            // which is also when input starts being accepted.
            transform.DOMove(m_StartPos.Value, 1f).OnComplete(() =>
            {
                Active = true;
                StartCoroutine(ManageStars());

                ActivatePlayButtons(true);
                StartCoroutine(PlayRandomIdleAnimation());
            });
        }

        /// <summary>
        /// Content-linked items use the single content button; all other items toggle every game
        /// button.
        /// </summary>
        private void ActivatePlayButtons(bool status)
        {
            if (m_Item.Item.IsLinkedToContent)
            {
                PlayContentButton.gameObject.SetActive(status);
            }
            else
            {
                foreach (var pb in PlayButtons)
                {
                    pb.gameObject.SetActive(status);
                }
            }
        }

        /// <summary>
        /// Random.Range with ints excludes the maximum, so the box gets one trigger from version_01
        /// to version_10. Exactly one of the surprise's version_01..version_05 bools is set true.
        /// Example: target 3 sets version_03 true and the other four false.
        /// </summary>
        private void SelectAnimation()
        {
            var stateName = "version_" + Random.Range(1, 11).ToString("D2");
            BoxAnimator.SetTrigger(stateName);

            var target = Random.Range(1, 6);

            for (var i = 1; i <= 5; i++)
            {
                stateName = "version_" + i.ToString("D2");
                SupriseAnimator.SetBool(stateName, i == target);
            }
        }

        /// <summary>
        /// After 1.5 s, fires a random Standby_ani_01..05 trigger every 3 s. The loop has no exit,
        /// so it runs until the object is disabled or destroyed.
        /// </summary>
        private IEnumerator PlayRandomIdleAnimation()
        {
            yield return new WaitForSeconds(1.5f);

            while (true)
            {
                var target = Random.Range(1, 6);
                var stateName = "Standby_ani_" + target.ToString("D2");
                SupriseAnimator.SetTrigger(stateName);
                yield return new WaitForSeconds(3f);
            }
        }

        /// <summary>
        /// Waits until the end of the frame, then sets the stars. With a pending unlock, stars
        /// earned earlier switch on at once and the new ones light 0.5 s apart. LastUnlock is then
        /// zeroed so the sequence plays only once. Example: UnlockedStars 3 and LastUnlock 2 give
        /// inactiveStars 1, so star 0 starts ON, and stars 1 and 2 turn ON after 0.5 s and 1 s.
        /// </summary>
        IEnumerator ManageStars()
        {
            yield return new WaitForEndOfFrame();

            if (m_SProgress != null && m_SProgress.LastUnlock > 0)
            {
                m_CanShowPopup = true;
                var inactiveStars = m_SProgress.UnlockedStars - m_SProgress.LastUnlock;
                for (var i = 0; i < 3; i++)
                {
                    StarList[i].gameObject.SetActive(true);

                    if (i < inactiveStars)
                    {
                        StarList[i].SetTrigger("State_ON");
                    }
                    else
                    {
                        StarList[i].SetTrigger("State_OFF");
                    }
                }

                for (var i = inactiveStars; i < m_SProgress.UnlockedStars; i++)
                {
                    yield return new WaitForSeconds(0.5f);
                    StarList[i].SetTrigger("State_ON");
                }
                m_SProgress.LastUnlock = 0;
            }
            else
            {
                // Without a pending unlock, stars below UnlockedStars are ON and the rest OFF; a
                // null progress turns all three OFF.
                for (var i = 0; i < 3; i++)
                {
                    StarList[i].gameObject.SetActive(true);

                    if (m_SProgress != null && i < m_SProgress.UnlockedStars)
                    {
                        StarList[i].SetTrigger("State_ON");
                    }
                    else
                    {
                        StarList[i].SetTrigger("State_OFF");
                    }
                }
            }
        }

        /// <summary>
        /// Waits for the frame's singleton instance to exist before showing it with the 5f
        /// argument.
        /// </summary>
        private IEnumerator ShowReasonRegister()
        {
            var coroutine = this.StartCoroutine<ReasonRegisterFrame>(AssetSingleton<ReasonRegisterFrame>.WaitForInstance());
            yield return coroutine.coroutine;
            AssetSingleton<ReasonRegisterFrame>.Instance.Show(5f);
        }

        private IEnumerator OpenAppRater()
        {
            var coroutine = this.StartCoroutine<AppRaterRenderer>(AssetSingleton<AppRaterRenderer>.WaitForInstance());
            yield return coroutine.coroutine;
            AssetSingleton<AppRaterRenderer>.Instance.Show();
        }

        /// <summary>
        /// Each time the view is enabled it returns to the hidden preview state and stops accepting
        /// input.
        /// </summary>
        private void OnEnable()
        {
            BoxAnimator.SetBool("Selected", false);
            BoxAnimator.Play("preview_hidden", -1, 0f);
            Active = false;
            BlockPanel.SetActive(false);
        }

        /// <summary>
        /// Reports the unsupported link type and the surprise id to Crashlytics with the current
        /// stack trace.
        /// </summary>
        private void CannotPlaySurpriseGameBecauseUnrecognizedConentLinkTypeWasFound(SurpriseContentLink contentLink)
        {
            CrashlyticsThreadSafe.RecordCustomException(
                "Surprisery: Found unsupported content",
                "link type " + contentLink.Type + " in surprise with id " + m_Item.Item.id,
                new System.Diagnostics.StackTrace()
            );
        }

        /// <summary>
        /// Only the first content link is examined: a Library link returns with no further action,
        /// and any other type is reported.
        /// </summary>
        public void PlayContent()
        {
            if (!Active) {
                return;
            }
            Debug.Log("play");

            if (m_Item.Item.IsLinkedToContent) {
                var content = m_Item.Item.contentLinks[0];

                if (content.Type == SurpriseContentLink.LinkType.Library)
                {
                    return;
                }

                CannotPlaySurpriseGameBecauseUnrecognizedConentLinkTypeWasFound(content);

                return;
            }
        }

        /// <summary>
        /// gameType arrives as an int and is cast to SurpriseryMiniGameType. If the item has no
        /// progress yet, one is registered first, so the mini-game parameters carry the record just
        /// registered.
        /// </summary>
        public void PlaySurpriseGame(int gameType)
        {
            if(Active)
            {
                if (m_SProgress == null)
                {
                    m_SProgress = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.RegisterSurprise(m_Item.Item.id);
                }

                var args = new PlaySurpriseryGameParameters
                {
                    SurpriseProgress = m_SProgress,
                    FamilyColor = m_Item.Item.Family.GetColor(),
                    SurpriseItem = m_Item.Item,
                    MiniGameType = (SurpriseryMiniGameType)gameType
                };

                ContentManager.OpenSurpriseryMinigame((SurpriseryMiniGameType)gameType, args);
            }
        }

        public void Close()
        {
            if (Active)
            {
                for (var i = 0; i < 3; i++)
                {
                    StarList[i].gameObject.SetActive(false);
                }
                ActivatePlayButtons(false);

                Active = false;
                BoxAnimator.SetTrigger("close");

                // The box returns to the cell in 0.35 s; BlockPanel turns off and the close
                // message is sent only when this tween completes.
                transform.DOMove(m_Item.RootPosition, 0.35f).OnComplete(() =>
                {
                    BlockPanel.SetActive(false);
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_CLOSE_ITEM());
                });

                // At most one popup every 2.5 minutes across all instances: guests get the
                // register prompt, others get the app rater when CanOpenAppRater allows it.
                if (m_CanShowPopup && (DateTime.Now - s_LastPopTime) > TimeSpan.FromMinutes(2.5))
                {
                    s_LastPopTime = DateTime.Now;
                    if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
                    {
                        this.StartCoroutine(ShowReasonRegister());
                    }
                    else if (CanOpenAppRater())
                    {
                        this.StartCoroutine(OpenAppRater());
                    }
                }
            }
        }

        /// <summary>
        /// Requires the rater not yet accepted or dismissed and more than two sessions. The country
        /// code must also differ from "us" after lowercasing, so "US" is excluded too.
        /// </summary>
        private bool CanOpenAppRater()
        {
            return !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.AppRaterAcceptedOrDismissed &&
                    FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.NumberOfSessions > 2 &&
                    !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.CountryCode.ToLower().Equals("us");
        }
    }
}

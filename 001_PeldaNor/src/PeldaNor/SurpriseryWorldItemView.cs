/*
 * Preview of a surprise picked at a screen-space point rather than from a grid cell. Open converts
 * ScreenSpacePosition into the parent's local space through Camera.main, places the view there and
 * tweens its anchored position to zero over one second. Close tweens back to that point, or to
 * zero when no point was given. In between, Active gates the single play button, PlaySurpriseGame
 * and Close. Stars, random animations and the throttled register or app rater popup behave as in
 * SurpriseItemView, but with their own cooldown.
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
    public class SurpriseryWorldItemView : MonoBehaviour
    {
        public bool Active { get; private set; }
        public RectTransform RTransform;
        public Animator BoxAnimator;
        public Animator SupriseAnimator;
        public Image SupriseImage;
        public Button PlayButton;
        public GameObject BlockPanel;

        /// <summary>
        /// Assigned in Open. Active turns true only in Open's tween callback, so PlaySurpriseGame
        /// and Close read it only after Open has run.
        /// </summary>
        SupSelectedItem m_Item;

        private SurpriseProgress m_SProgress;
        /// <summary>
        /// Set only when ManageStars plays a fresh unlock; Close shows a popup only when it is
        /// true.
        /// </summary>
        private bool _CanShowPopup;

        public List<Animator> StarList;

        /// <summary>
        /// Static and separate from SurpriseItemView's timestamp, so each view type has its own
        /// 2.5-minute cooldown.
        /// </summary>
        private static DateTime _LastPopTime;


        public void Open(SupSelectedItem sItem)
        {

            SupriseImage.enabled = false;
            m_SProgress = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.GetSurpriseProgress(sItem.Item.id);

            for (var i = 0; i < 3; i++)
            {
                StarList[i].gameObject.SetActive(false);
            }

            PlayButton.gameObject.SetActive(false);

            m_Item = sItem;

            // Without a screen position, the tween below starts from wherever the view currently
            // sits.
            if (sItem.ScreenSpacePosition != null)
            {
                Vector2 pos;
                // Converts the screen point into local coordinates of the parent rect, using
                // Camera.main as the camera.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(RTransform.parent.GetComponent<RectTransform>(),
                  sItem.ScreenSpacePosition.Value,
                  Camera.main,
                  out pos);
                RTransform.anchoredPosition = pos;
            }

            // Unlike SurpriseItemView, the box is marked Selected here; OnEnable clears it again.
            BoxAnimator.SetBool("Selected", true);
            ImageHelper.LoadSpriteIntoImage(SupriseImage, sItem.Item.imageDetail, null, SpriteMeshType.FullRect, () =>
            {
                SupriseImage.enabled = true;
            });
            ImageHelper.LoadSpriteIntoImage(SupriseImage, sItem.Item.image, null, SpriteMeshType.FullRect, () =>
            {
                SupriseImage.enabled = true;
            });
            // The image stays disabled until one of the loads that has a callback completes.
            ImageHelper.LoadSpriteIntoImage(SupriseImage, sItem.Item.imageDetail, null, SpriteMeshType.FullRect, null);

            Active = false;
            BlockPanel.SetActive(true);

            SelectAnimation();

            // Tweens to the parent's anchor point; the play button, stars and idle loop appear
            // only when this finishes.
            RTransform.DOAnchorPos(Vector2.zero, 1f).OnComplete(() =>
            {
                Active = true;
                StartCoroutine(ManageStars());

                PlayButton.gameObject.SetActive(true);
                StartCoroutine(PlayRandomIdleAnimation());
            });


        }

        /// <summary>
        /// Picks one box trigger from version_01 to version_10 and sets exactly one of the
        /// surprise's five version bools true, for example version_05 when target is 5.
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
        /// Fires a random Standby_ani_01..05 trigger every 3 s after an initial 1.5 s; the loop
        /// only stops when the object is disabled or destroyed.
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
        /// Stars earned earlier switch on at once and newly unlocked ones light 0.5 s apart, after
        /// which LastUnlock is cleared. Example: UnlockedStars 2 and LastUnlock 1 give star 0 ON,
        /// stars 1 and 2 OFF, then star 1 ON after 0.5 s.
        /// </summary>
        IEnumerator ManageStars()
        {
            yield return new WaitForEndOfFrame();

            if (m_SProgress != null && m_SProgress.LastUnlock > 0)
            {
                _CanShowPopup = true;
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
        /// Registers progress for the item if none exists, then opens the mini-game whose type is
        /// given by gameType.
        /// </summary>
        public void PlaySurpriseGame(int gameType)
        {
            if (Active)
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
                PlayButton.gameObject.SetActive(false);

                Active = false;
                BoxAnimator.SetTrigger("close");

                // With no screen position, the box returns to the anchor point, which is also
                // where Open left it.
                var target = Vector2.zero;

                if (m_Item.ScreenSpacePosition != null)
                {
                    Vector2 pos;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(RTransform.parent.GetComponent<RectTransform>(),
                      m_Item.ScreenSpacePosition.Value,
                      Camera.main,
                      out pos);
                    target = pos;
                }

                // BlockPanel turns off and MK_SUP_CLOSE_ITEM is sent only when this 0.35 s tween
                // completes.
                RTransform.DOAnchorPos(target, 0.35f).OnComplete(() =>
                {
                    BlockPanel.SetActive(false);
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_CLOSE_ITEM());
                });

                // Guests get the register prompt, others get the app rater if allowed, at most
                // once per 2.5 minutes.
                if (_CanShowPopup && (DateTime.Now - _LastPopTime) > TimeSpan.FromMinutes(2.5))
                {
                    _LastPopTime = DateTime.Now;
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
        /// The rater must not yet be accepted or dismissed, there must be more than two sessions,
        /// and the country code must not be "us" in any letter case.
        /// </summary>
        private bool CanOpenAppRater()
        {
            return !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.AppRaterAcceptedOrDismissed &&
                    FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.NumberOfSessions > 2 &&
                   !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.CountryCode.ToLower().Equals("us");
        }
    }
}

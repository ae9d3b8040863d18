/*
 * Runs the avatar edit panel. Show opens it, fills the avatar scroller and flags a guest child
 * that has no gender or birthday; such a child must pick an age tier and pass a parent gate before
 * saving. Each frame, Update keeps the validation button disabled while the selected avatar is
 * locked or the uninitialized child still lacks a gender. OnLockClicked spends 9 stars to unlock
 * the selected avatar; if the child cannot afford it, it pings the stars and may show the register
 * prompt. DoSaveAndClose writes the changes to the child and persists them, through a service
 * request for registered users or a local save for guests, then closes the panel as Close does.
 * Show and close start coroutines that show or hide the shared AvatarFrameRenderer and cancel each
 * other through the stored handles.
 */
using System;
using System.Collections;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
	public class HubUIAvatarEditPanel : MonoBehaviour
	{
		#region Atributes

		[SerializeField]
		private Animator _AvatarEditAnimator;
		[SerializeField]
		private ChildAvatarScroller _AvatarScroller;
        [SerializeField]
        private HubUIAvatarAgeEditPanel _AgeEditPanel;
        [SerializeField]
        private Animator _StarsLockAnimator;
        [SerializeField]
        private Button _ValidationButton;
        [SerializeField]
        private Button _LockButton;
        [SerializeField]
        private Animator _ArrowAnimator;

        /// <summary>
        /// Set while the frame show or hide is in progress and cleared in the renderer's completion
        /// callback, so a second call exits early instead of starting again.
        /// </summary>
        private bool _ShowingFrame;
        private bool _HidingFrame;
        /// <summary>
        /// True when the current user is a guest and the child has no gender or a birthday of 0 or
        /// less; set in Show.
        /// </summary>
        private bool _ChildNotInit;
        private bool _Open;
        /// <summary>
        /// Starts at DateTime's default minimum, so the first unaffordable lock tap always passes
        /// the 2.5-minute throttle.
        /// </summary>
        private DateTime _LastPopTime;
        /// <summary>
        /// Handles kept so Show can stop a pending hide and Close or save can stop a pending show.
        /// </summary>
        private Coroutine _ShowAvatarFrame;
        private Coroutine _HideAvatarFrame;

        /// <summary>
        /// 9 stars is the unlock price; OnLockClicked removes the same amount. Example: 8 stars
        /// cannot afford it, 9 can.
        /// </summary>
        private bool CanChildAffordCurrentAvatar
        {
            get
            {
                return FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.CurrentStarCount >= 9;
            }
        }

        private bool IsCurrentAvatarLocked
        {
            get
            {
                // No selection counts as unlocked, so it does not disable the validation button.
                if (_AvatarScroller.SelectedAvatarInfo == null)
                    return false;

                return !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.IsAvatarUnlocked(_AvatarScroller.SelectedAvatarInfo);
            }
        }

        #endregion

        #region Unity Functions
        
        /// <summary>
        /// Called by Unity just before any of the Update methods is called the first time.
        /// </summary>
        void Start()
        {
            // Clearing runtime listeners first keeps OnAgeToggle from being added twice if Start
            // runs again on this event.
            _AgeEditPanel.OnToggleOn.RemoveAllListeners();
            _AgeEditPanel.OnToggleOn.AddListener(OnAgeToggle);
        }

        /// <summary>
        /// Update is called every frame, if the
        /// MonoBehaviour is enabled.
        /// </summary>
        void Update()
        {
            if (!_Open)
                return;

            // Recomputed every frame, so this overrides the value set by OnAgeToggle or Show from
            // the next frame on.
            _ValidationButton.interactable = !IsCurrentAvatarLocked;

            // An uninitialized child keeps the button disabled until the age panel or the stored
            // child provides a gender.
            if (_ChildNotInit && 
                string.IsNullOrEmpty(_AgeEditPanel.Gender) &&
                string.IsNullOrEmpty(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.Gender))
            {
                _ValidationButton.interactable = false;
                return;
            }

            _ArrowAnimator.SetBool("Info_ON", false);
        }

        #endregion

        #region Private Funcitons

        private void OnAgeToggle()
        {
            // Enables at once; Update corrects the state on the next frame if the selected avatar
            // is locked.
            _ValidationButton.interactable = true;
        }

        #endregion
        #region Public Functions

        public void Show()
        {
            // Stops a running hide so it cannot hide the frame after it reappears.
            if (_HideAvatarFrame != null)
            {
                StopCoroutine(_HideAvatarFrame);
                _HideAvatarFrame = null;
            }

            _ShowAvatarFrame = StartCoroutine(ShowAvatarFrame());

            if (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest &&
                (string.IsNullOrEmpty(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.Gender) ||
                 FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.Birthday <= 0))
            {
                _ChildNotInit = true;
            }
            else
                _ChildNotInit = false;

            _Open = true;
            _AvatarEditAnimator.SetBool("Opened", true);
            _ArrowAnimator.SetBool("Info_ON", false);
            // Initial state only; Update refines it on the following frames.
            _ValidationButton.interactable = !_ChildNotInit;
            // GetCurrentAvatarInfo may unlock the child's current avatar as a side effect before
            // the scroller gets its data.
            _AvatarScroller.SetData(GetCurrentAvatarInfo(), FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.AvatarList, OnSelectedChange);
        }
        

        public void Close()
        {
            _Open = false;
            if (_ShowAvatarFrame != null)
            {
                StopCoroutine(_ShowAvatarFrame);
                _ShowAvatarFrame = null;
                // The show flag is normally cleared in the renderer callback, which a stopped
                // coroutine may never reach, so it is reset here.
                _ShowingFrame = false;
            }
            _HideAvatarFrame = StartCoroutine(HideAvatarFrame());
            _AvatarEditAnimator.SetBool("Opened", false);

            // The hub state is reset only when this panel is the current screen, so closing late
            // does not clear another panel's state.
            if (FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.CurrentHubScreenState == HubScreenState.AvatarEdit)
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel() { NewState = HubScreenState.None});
        }

        public void SaveAndClose()
        {
            StartCoroutine(DoSaveAndClose());
        }

        public void OnLockClicked()
        {
            // Does nothing when nothing is selected or the avatar ID is already in the unlocked
            // list.
            if (_AvatarScroller.SelectedAvatarInfo == null || FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.UnlockedAvatarImages.Contains(_AvatarScroller.SelectedAvatarInfo.AvatarID))
                return;

            if (CanChildAffordCurrentAvatar)
            {
                // Unlocking in the data happens at once; the star removal animation follows and
                // the renderer saves when it completes.
                FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.UnlockAvatar(_AvatarScroller.SelectedAvatarInfo);
                _AvatarScroller.UpdateUnlock();
                _StarsLockAnimator.SetBool("Hidden", true);
                StartCoroutine(RemoveStarsFromAvatar(9));
            }
            else
            {
                StartCoroutine(PingAvatarStars());
                _StarsLockAnimator.SetTrigger("Locked");

                // The register prompt is throttled to one showing per 2.5 minutes of failed unlock
                // taps.
                if (DateTime.Now - _LastPopTime > TimeSpan.FromMinutes(2.5))
                {
                    _LastPopTime = DateTime.Now;
                    StartCoroutine(ShowReasonRegister());
                }
            }
        }

        #endregion

        #region private functions

        private IEnumerator DoSaveAndClose()
        {
            bool needDbSave = false;
            Child child = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild;

            if (_ChildNotInit)
            {
                // A missing tier choice or a failed parent gate exits the coroutine, leaving the
                // panel open and nothing saved.
                if (string.IsNullOrEmpty(_AgeEditPanel.Gender) || _AgeEditPanel.Birthday <= 0)
                    yield break;

                yield return this.StartCoroutine<ParentGate>(AssetSingleton<ParentGate>.WaitForInstance()).coroutine;
                Coroutine<bool> result = this.StartCoroutine<bool>(AssetSingleton<ParentGate>.Instance.ShowGate());
                yield return result.coroutine;

                if (!result.Value)
                    yield break;

                child.Birthday = _AgeEditPanel.Birthday;
                child.Gender = _AgeEditPanel.Gender;
                needDbSave = true;
            }

            //Assert only unlocked avatar are selected
            if (_AvatarScroller.SelectedAvatarInfo != null &&
                !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.Avatar.ImgPortrait.Equals(
                    _AvatarScroller.SelectedAvatarInfo.AvatarPortrait) &&
                FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.IsAvatarUnlocked(_AvatarScroller.SelectedAvatarInfo))
            {
                child.Avatar.ImgPortrait = _AvatarScroller.SelectedAvatarInfo.AvatarPortrait;
                child.Avatar.ImgSleep = _AvatarScroller.SelectedAvatarInfo.AvatarSleep;
                child.Avatar.ImgWink = _AvatarScroller.SelectedAvatarInfo.AvatarWink;

                needDbSave = true;


				FluxDispatcher<MKDispatcher>.Instance.Dispatch (new MK_USR_CHILD_AVATAR_CHANGE ());
            }

            if (needDbSave)
            {
                if (!FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
                {
                    // Falls back to the scroller's starting avatar when nothing is selected.
                    int avatarID = _AvatarScroller.SelectedAvatarInfo != null ? _AvatarScroller.SelectedAvatarInfo.AvatarID : _AvatarScroller.StartAvatarInfo.AvatarID;
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_UPD_AVATAR() { Child = child});
					// The service request runs as a separate coroutine, so the panel closes
					// without waiting for it.
					StartCoroutine(StartAvatarUpdate(Child.GetUpdateJson(child.Avatar.Name, child.Gender, child.Birthday, avatarID, child.CurrentProgress.CurrentStarCount, child.CurrentProgress.UnlockedCreatorDrawingNames, child.CurrentProgress.UnlockedAvatarImages)));
                }
                else
                {
                    child.SaveDefaultChild();
                }
            }

            // Closes the same way Close does, except that the hub state is always reset to None,
            // whatever screen is current.
            if (_ShowAvatarFrame != null)
            {
                StopCoroutine(_ShowAvatarFrame);
                _ShowAvatarFrame = null;
            }
            _HideAvatarFrame = StartCoroutine(HideAvatarFrame());
            
            _Open = false;
            
            _AvatarEditAnimator.SetBool("Opened", false);
            
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel() { NewState = HubScreenState.None });
        }

		private IEnumerator StartAvatarUpdate(string json)
		{
			// Sends the locale string, child ID and JSON through ServiceManager; the returned
			// request is not inspected.
			SvUpdateAvatar svAvatarUpdate = new SvUpdateAvatar (FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString(), FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.ChildID, json);

			yield return this.StartCoroutine<IServiceRequest>(UnitySingleton<ServiceManager>.Instance.GetService(svAvatarUpdate)).coroutine;
		}

        private AvatarInfo GetCurrentAvatarInfo()
        {
            AvatarInfo currentAvatar = null;
            var availableAvatarList = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.AvatarList;
            var child = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild;

            // Collapses "s3//" into "s3/" before matching. Example: "a/s3//x.png" becomes
            // "a/s3/x.png" and then matches the first list entry whose portrait contains it.
            string imgUrl = child.Avatar.ImgPortrait.Replace("s3//", "s3/");
            
            if (!string.IsNullOrEmpty(imgUrl))
            {
                foreach (var availableAvatar in availableAvatarList)
                {
                    if (availableAvatar.AvatarPortrait.Contains(imgUrl))
                    {
                        currentAvatar = availableAvatar;
                        break;
                    }
                }
            }

            // Makes sure the child's current avatar counts as unlocked, so it stays selectable and
            // savable.
            if(currentAvatar != null && !child.CurrentProgress.IsAvatarUnlocked(currentAvatar))
            {
                child.CurrentProgress.UnlockAvatar(currentAvatar);
            }

            return currentAvatar;
        }

        private void OnSelectedChange()
        {
            if (_AvatarScroller.SelectedAvatarInfo != null && !FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.IsAvatarUnlocked(_AvatarScroller.SelectedAvatarInfo))
            {
                // The blend value is the child's star count, which drives the lock star animation.
                _StarsLockAnimator.SetFloat("Blend", FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.CurrentStarCount);
                _StarsLockAnimator.SetBool("Hidden", false); //Make the Star Animation Play!
            }
            else
                _StarsLockAnimator.SetBool("Hidden", true);
        }

        private IEnumerator ShowAvatarFrame()
        {
            if(_ShowingFrame)
                yield break;
            
            _ShowingFrame = true;

            yield return this.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance()).coroutine;

            AssetSingleton<AvatarFrameRenderer>.Instance.FrameCanvas.planeDistance = 100;
            // The completion callback clears both the handle and the flag, allowing later shows.
            AssetSingleton<AvatarFrameRenderer>.Instance.Show(CornerSlideType.UpperLeftHorizontal, Vector2.zero, ()=>
            {
                _ShowAvatarFrame = null;

                _ShowingFrame = false;
            }, false, 0.5f);
        }

        private IEnumerator HideAvatarFrame()
        {
            // Nothing to hide if the renderer was never created.
            if (!AssetSingleton<AvatarFrameRenderer>.IsInstanciated || _HidingFrame)
                yield break;

            _HidingFrame = true;

            yield return this.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance()).coroutine;

            AssetSingleton<AvatarFrameRenderer>.Instance.Hide(()=> {
                _HideAvatarFrame = null;

                _HidingFrame = false;
            }, 0.5f);
        }

        private IEnumerator PingAvatarStars()
        {
            yield return this.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance()).coroutine;

            AssetSingleton<AvatarFrameRenderer>.Instance.PingStarsCount();
        }

        private IEnumerator RemoveStarsFromAvatar(int amount, UnityEngine.Events.UnityAction callback = null)
        {
            yield return this.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance()).coroutine;
            
            // The optional callback runs before the renderer saves, once the star decrease
            // completes at the lock button's position.
            AssetSingleton<AvatarFrameRenderer>.Instance.DecreaseStars(amount,
                "Avatar",
                _LockButton.transform.position, () => {
                    callback?.Invoke();
                    AssetSingleton<AvatarFrameRenderer>.Instance.Save();
                });
        }

        private IEnumerator ShowReasonRegister()
        {
            // Waits 1 s after the failed unlock before showing the register frame with 5.0 as its
            // argument.
            yield return new WaitForSeconds(1f);

            yield return this.StartCoroutine<ReasonRegisterFrame>(AssetSingleton<ReasonRegisterFrame>.WaitForInstance()).coroutine;

            AssetSingleton<ReasonRegisterFrame>.Instance.Show(5.0f);
        }
        #endregion

    }
}

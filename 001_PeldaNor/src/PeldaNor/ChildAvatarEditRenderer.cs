/*
 * Drives the child avatar editing screen. It observes the user store; when an open-avatar-edit
 * event is sent it locks the screen, and on success it unlocks it, shows the avatar frame and
 * fills the scroller. A guest child with no gender or birthday also gets the age control, and
 * saving then requires both values and a passed parent gate. Locked avatars can be bought for 9
 * stars through the lock button. Saving copies the chosen avatar images into the current child,
 * then either sends an update to the server for registered users or saves the default child
 * locally for guests.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Flux;

namespace PeldaNor
{
	public class ChildAvatarEditRenderer : MonoBehaviour,IFluxStoreObserver
	{
		public Animator AvatarEditAnimator;
		public ChildAvatarScroller AvatarScroller;
		public Animator StarsLockAnimator;
		public Button ValidationButton;
		public ChildAvatarAgeControl AgeControl;
        public Button LockButton;
        public Animator ArrowAnimator;

		/// <summary>
		/// Starts at DateTime.MinValue, so the first unaffordable lock click always schedules the
		/// register prompt.
		/// </summary>
		private System.DateTime _LastPopTime;

		private void Start ()
		{
		    // Paired with the unregister in OnDestroy; store events arrive through Refresh.
		    UserManagerStore.Instance.RegisterObserver(this);
			// Existing listeners are cleared first, so only this one enables the validation button
			// once the age control reports a value.
			AgeControl.OnSetEvent.RemoveAllListeners();
			AgeControl.OnSetEvent.AddListener(()=>
			                                  {
				ValidationButton.interactable = true;
			});
		}

		/// <summary>
		/// Recomputed on each successful open. It is true for a guest child missing a gender or a
		/// positive birthday, and it both shows the age control and makes saving demand new age
		/// data.
		/// </summary>
		private bool _ChildNotInit;

		public void Refresh (IFluxEvent refreshEvent)
		{
			if(refreshEvent is OpenChildAvatarEditEvent)
			{
				OpenChildAvatarEditEvent ev = refreshEvent as OpenChildAvatarEditEvent;
				// Sent means the request is still in flight, so input stays blocked until the
				// Success branch turns the lock off.
				if(ev.State == ProcessState.Sent){
					StartCoroutine(ToggleScreenlock(true));
				}
				else if(ev.State == ProcessState.Success)
				{
					StartCoroutine(ToggleScreenlock(false));
					StartCoroutine(ShowAvatarFrame());

					if(UserManagerStore.Instance.CurrentUser.IsGuest
					   && (string.IsNullOrEmpty(UserManagerStore.Instance.CurrentChild.Gender)
					   || UserManagerStore.Instance.CurrentChild.Birthday <= 0))
					{
						_ChildNotInit = true;
						AgeControl.gameObject.SetActive(true);
					}
					else
					{
						_ChildNotInit = false;
						AgeControl.gameObject.SetActive(false);
					}

					Open(UserManagerStore.Instance.AvatarList);
				}
			}
		}

		private AvatarInfo GetCurrentAvatarInfo()
		{
			AvatarInfo info = null;

            List<AvatarInfo> aList = UserManagerStore.Instance.AvatarList;
            Child child = UserManagerStore.Instance.CurrentChild;

			// Extract the current avatar ID from the avatar image portrait
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\d+(.\.png)");
			// The pattern takes one or more digits, then any single character, then .png. A
			// portrait path ending in avatar_07b.png therefore yields 07b.png, which is then
			// matched as a substring of each avatar's portrait path. An empty match leaves info
			// null.
			string id = regex.Match(child.Avatar.ImgPortrait).Value;

			if(!string.IsNullOrEmpty(id))
			{
				for (int i = 0; i < aList.Count; i++) {
					if(aList[i].AvatarPortrait.Contains(id))
					{
						info = aList[i];
						break;
					}
				}
			}

			// Unlock avatar if doesn't exist
			if(info != null && !child.AProgress.IsAvatarUnlocked(info))
			{
				child.AProgress.UnlockAvatar(info);
			}

			return info;
		}

		void OnSelectedChange()
		{
			if(AvatarScroller.SelectedAvatarInfo != null && 
			   !UserManagerStore.Instance.CurrentChild.AProgress.IsAvatarUnlocked(AvatarScroller.SelectedAvatarInfo))
			{
				// The Blend parameter receives the child's current star count as a float.
				StarsLockAnimator.SetFloat("Blend", (float)UserManagerStore.Instance.CurrentChild.AProgress.CurrentStarCount);
				StarsLockAnimator.SetBool("Hidden",false);
			}
			else
			{
				StarsLockAnimator.SetBool("Hidden",true);
			}
		}

        bool opened;

		public void Open(List<AvatarInfo> aList)
		{
            opened = true;

			AvatarEditAnimator.SetBool("Opened", true);
            ArrowAnimator.SetBool("Info_ON", false);
			// Update recomputes this every frame while opened, from the lock state and gender
			// rather than from _ChildNotInit.
			ValidationButton.interactable = !_ChildNotInit;
			// The avatar the child currently wears becomes the start selection, and the callback
			// refreshes the stars lock overlay through OnSelectedChange.
			AvatarScroller.SetData(GetCurrentAvatarInfo(),aList,()=>
			                       {
				OnSelectedChange();
			});
		}

        bool showingAvatarFrame;

		public void Close()
		{
                opened = false;

                StartCoroutine(HideAvatarFrame());
                AvatarEditAnimator.SetBool("Opened", false);
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_CLOSE_CHILD_AVATAR_EDIT, null));
		}

		public void SaveAndClose()
		{
                StartCoroutine(DoSaveAndClose());
		}

        System.Collections.IEnumerator DoSaveAndClose()
        {
            bool shouldSave = false;
            Child currentChild = UserManagerStore.Instance.CurrentChild;

            // A missing gender or birthday ends the coroutine without saving or closing, so the
            // screen stays open; a refused parent gate does the same.
            if (_ChildNotInit)
            {
                if (string.IsNullOrEmpty(AgeControl.Gender)
                    || AgeControl.Birthday <= 0)
                {
                    yield break;
                }
                // The gate asset may still be loading, so its instance is awaited before ShowGate
                // is called.
                Coroutine<ParentGate> gate = this.StartCoroutine<ParentGate>(AssetSingleton<ParentGate>.WaitForInstance());
                yield return gate.coroutine;

                Coroutine<bool> result = this.StartCoroutine<bool>(ParentGate.Instance.ShowGate());

                yield return result.coroutine;

                if (!result.Value)
                {
                    yield break;
                }

                currentChild.Birthday = AgeControl.Birthday;
                currentChild.Gender = AgeControl.Gender;
                shouldSave = true;
            }

			// Only a selection that differs from the current portrait and is already unlocked
			// replaces the portrait, sleep and wink images; a locked selection is ignored here.
			if(AvatarScroller.SelectedAvatarInfo != null &&
			   !UserManagerStore.Instance.CurrentChild.Avatar.ImgPortrait.Equals(AvatarScroller.SelectedAvatarInfo.AvatarPortrait)
			   && 
			   UserManagerStore.Instance.CurrentChild.AProgress.IsAvatarUnlocked(AvatarScroller.SelectedAvatarInfo))
			{
                currentChild.Avatar.ImgPortrait = AvatarScroller.SelectedAvatarInfo.AvatarPortrait;
                currentChild.Avatar.ImgSleep = AvatarScroller.SelectedAvatarInfo.AvatarSleep;
                currentChild.Avatar.ImgWink = AvatarScroller.SelectedAvatarInfo.AvatarWink;

                shouldSave = true;
                FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_CHILD_AVATAR_CHANGE, null));
			}

            if (shouldSave)
            {
                if (!UserManagerStore.Instance.CurrentUser.IsGuest)
                {
                    // Falls back to the avatar the screen opened with when nothing is selected.
                    int avatarID;
                    if (AvatarScroller.SelectedAvatarInfo != null)
                    {
                        avatarID = AvatarScroller.SelectedAvatarInfo.AvatarID;
                    }
                    else
                    {
                        avatarID = AvatarScroller.StartAvatarInfo.AvatarID;
                    }
                    
                    // The store is notified first. The server request runs as a separate
                    // coroutine, and the screen closes without waiting for it.
                    FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_UPD_AVATAR, currentChild));

                    StartCoroutine(StartAvatarUpdate(
                        Child.GetUpdateJson(currentChild.Avatar.Name
                                            ,currentChild.Gender
                                            ,currentChild.Birthday
                                            , avatarID)));
                }
                else
                {
                    currentChild.SaveDefaultChild();
                }
            }

            // Reached whether or not anything was saved, so confirming an unchanged selection
            // still closes the screen.
            StartCoroutine(HideAvatarFrame());
            AvatarEditAnimator.SetBool("Opened", false);
            FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_CLOSE_CHILD_AVATAR_EDIT, null));
        }

        System.Collections.IEnumerator StartAvatarUpdate(string json)
        {
            SvUpdateAvatar request = new SvUpdateAvatar(UserManagerStore.Instance.CurrentUser.Locale.ToString(),
                                                        UserManagerStore.Instance.CurrentChild.ChildID, 
                                                        json);

			Coroutine<IServiceRequest> rInfo = this.StartCoroutine<IServiceRequest>(Singleton<ServiceManager>.Instance.GetService(request));
			yield return rInfo.coroutine;
		}

		void OnDestroy()
		{
		    UserManagerStore.Instance.UnregisterObserver(this);
		}

		IEnumerator ToggleScreenlock(bool isON)
		{
			Coroutine<ScreenlockHelper> result = this.StartCoroutine<ScreenlockHelper>(AssetSingleton<ScreenlockHelper>.WaitForInstance());

			yield return result.coroutine;

            if (isON)
            {
                // Parented to the main camera at local z 6 so the lock sits in front of the view.
                // Turning it off leaves it where it is.
                ScreenlockHelper.Instance.gameObject.transform.SetParent(Camera.main.transform, false);
                ScreenlockHelper.Instance.gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, 6.0f);
            }

            ScreenlockHelper.Instance.Toggle(isON);

			yield return true;
		}
        public void OnLockClicked()
        {
            // Nothing to buy when no avatar is selected or the selected one is already in the
            // unlocked list.
            if (AvatarScroller.SelectedAvatarInfo == null
                || UserManagerStore.Instance.CurrentChild.AProgress.UnlockedAvatarImages.Contains(AvatarScroller.SelectedAvatarInfo.AvatarID))
            {
                return;
            }

            // The price is fixed at 9 stars. The same 9 is both the affordability threshold and
            // the amount passed to DecreaseStars, so the two must change together.
            if (CanChildAffordCurrentAvatar)
            {
                UserManagerStore.Instance.CurrentChild.AProgress.UnlockAvatar(AvatarScroller.SelectedAvatarInfo);
                AvatarScroller.UpdateUnlock();
				StarsLockAnimator.SetBool("Hidden",true);

				StartCoroutine(RemoveStarsFromAvatar(9, null));
            }
            else
            {
                StartCoroutine(PingAvatarStars());
                StarsLockAnimator.SetTrigger("Locked");

                // Throttles the register prompt to at most once every 2.5 minutes, however often a
                // locked avatar is clicked.
                if (System.DateTime.Now - _LastPopTime > System.TimeSpan.FromMinutes(2.5))
                {
                    _LastPopTime = System.DateTime.Now;
                    StartCoroutine(ShowReasonRegister());
                }
            }
        }

        bool CanChildAffordCurrentAvatar
        {
            get
            {
                Child child = UserManagerStore.Instance.CurrentChild;
                return child.AProgress.CurrentStarCount >= 9;
            }
        }

        bool IsCurrentAvatarLocked
        {
            get
            {
                if (AvatarScroller.SelectedAvatarInfo == null)
                {
                    return false;
                }

                Child child = UserManagerStore.Instance.CurrentChild;
                return !child.AProgress.IsAvatarUnlocked(AvatarScroller.SelectedAvatarInfo);
            }
        }

		/// <summary>
		/// Runs every frame while opened. The validation button is disabled while the selected
		/// avatar is locked, or when neither the age control nor the child has a gender; otherwise
		/// the hint arrow is hidden.
		/// </summary>
		private void Update() {
			if(!this.opened) {
				return;
			}

            ValidationButton.interactable = !IsCurrentAvatarLocked;

			if(string.IsNullOrEmpty(AgeControl.Gender) 
			                      && string.IsNullOrEmpty(UserManagerStore.Instance.CurrentChild.Gender)) {
                ValidationButton.interactable = false;
			}
            else
            {
                ArrowAnimator.SetBool("Info_ON", false);
            }
		}

        public void ShowArrow()
        {
            // The arrow is shown only while no gender is known from either source, matching the
            // condition under which Update disables validation.
            if (string.IsNullOrEmpty(AgeControl.Gender) 
			                      && string.IsNullOrEmpty(UserManagerStore.Instance.CurrentChild.Gender)) {
                ArrowAnimator.SetBool("Info_ON", true);
            }
        }

		IEnumerator ShowAvatarFrame()
		{
			// The flag stops a second call from starting another wait for the frame asset while
			// one is still pending. It is cleared once Show has been called.
			if(this.showingAvatarFrame) {
				yield break;
			}
			
			this.showingAvatarFrame = true;
			Coroutine<AvatarFrameRenderer> result = this.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance());

			yield return result.coroutine;

			AvatarFrameRenderer.Instance.FrameCanvas.planeDistance = 100.0f;
			AvatarFrameRenderer.Instance.Show(CornerSlideType.UpperLeftHorizontal,Vector2.zero,()=>
			{
			},false);
			this.showingAvatarFrame = false;
		}

		IEnumerator HideAvatarFrame()
		{
			// Returns early rather than waiting, so hiding does not wait for a frame that has not
			// been created.
			if(!AssetSingleton<AvatarFrameRenderer>.IsInstanciated)
			{
				yield break;
			}
			
			Coroutine<AvatarFrameRenderer> result = this.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance());
			yield return result.coroutine;
			AvatarFrameRenderer.Instance.Hide();
		}

		IEnumerator PingAvatarStars()
		{
			Coroutine<AvatarFrameRenderer> result = this.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance());
			yield return result.coroutine;
			AvatarFrameRenderer.Instance.PingStarsCount();
		}

		IEnumerator RemoveStarsFromAvatar(int amount,UnityEngine.Events.UnityAction callback)
		{
			Coroutine<AvatarFrameRenderer> result = this.StartCoroutine<AvatarFrameRenderer>(AssetSingleton<AvatarFrameRenderer>.WaitForInstance());
			yield return result.coroutine;
			// When the decrease completes, the optional callback runs first and the frame is saved
			// afterwards.
			AvatarFrameRenderer.Instance.DecreaseStars(amount,"Avatar",LockButton.transform.position,()=>{
				if(callback != null)
					callback();

				AvatarFrameRenderer.Instance.Save();
			});
		}

		IEnumerator ShowReasonRegister()
		{
			yield return new WaitForSeconds(1.0f);
			Coroutine<ReasonRegisterFrame> result = this.StartCoroutine<ReasonRegisterFrame>(AssetSingleton<ReasonRegisterFrame>.WaitForInstance());
			yield return result.coroutine;
			ReasonRegisterFrame.Instance.Show();
		}
	}
}

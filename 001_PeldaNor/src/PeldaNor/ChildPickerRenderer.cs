/*
 * Home-screen avatar control that shows the current child's portrait, name and star count. For a
 * non-guest, tapping the avatar reveals an edit button. When there is more than one child, the
 * same tap also opens a scroller listing the other children. This class is the EnhancedScroller
 * delegate, and allChildren, filled in ShowScroller, supplies the cell count and the data each
 * cell binds to. Picking a cell dispatches USR_SET_ACTIVE_CHILD, and the store event that follows
 * comes back through Refresh, which closes the scroller and redraws. Guests skip the picker and go
 * straight to avatar editing.
 */
using UnityEngine;
using System.Collections;
using Flux;
using PeldaNor.Flux;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.Events;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using System;

namespace PeldaNor
{
	public class ChildPickerRenderer : MonoBehaviour,IEnhancedScrollerDelegate,IFluxStoreObserver
	{
		public AvatarCell currentAvatarCell;
		public RectTransform avatarRoot;
		public EnhancedScroller scroller;
		public AvatarCell CellPrefab;
		public Animator hideWhenScrollerIsOpened;
		public Button editAvatarButton;
		public GameObject StarCountView;
		public Text StarCountText;
		public Animator ScrollerStarCount;
		public Animator ScrollerAnimator;

		/// <summary>
		/// Scroller of The Panel
		/// </summary>

		public Scroll_mapping AvatarScrollMapper;
		public ScrollRect AvatarScrollRect;

		/// <summary>
		/// Every child except the current one, rebuilt each time the scroller opens. Indices match
		/// the scroller's dataIndex.
		/// </summary>
		private List<Child> allChildren = new List<Child>();
		/// <summary>
		/// Compared by reference and by ChildID so that repeated events do not redraw the same
		/// child.
		/// </summary>
		private Child lastDrawnChild;
		/// <summary>
		/// Starts at -1, which no star count matches. OnEnable sets the real value.
		/// </summary>
		private int _CurStarCount = -1;

		private void Start()
		{
            UserManagerStore.Instance.RegisterObserver(this);
            CatalogStore.Instance.RegisterObserver(this);

            currentAvatarCell.OnClickAction = OnCurrentAvatarCellClicked;

            // Runs the same toggle as tapping the avatar, collapsing the open state, before
            // dispatching the edit action.
            editAvatarButton.onClick.AddListener(delegate
			{
				OnCurrentAvatarCellClicked(currentAvatarCell);
				OpenAvatarEdit();
			});

			editAvatarButton.gameObject.SetActive(false);
			StarCountView.gameObject.SetActive(false);

			StartCoroutine(ShowStars());
		}

		private void OnEnable()
		{
			_CurStarCount = UserManagerStore.Instance.CurrentChild.AProgress.CurrentStarCount;
			StarCountText.text = _CurStarCount.ToString();
		}

		private void OnCurrentAvatarCellClicked(AvatarCell cell)
		{
			if (UserManagerStore.Instance.CurrentUser.IsGuest)
			{
				OpenAvatarEdit();
				return;
			}

			// The control counts as open when either the scroller or the edit button is visible. A
			// tap then closes both and brings back the star count.
			if (scroller.gameObject.activeSelf || editAvatarButton.gameObject.activeSelf)
			{
				if (IsScrollerBeingShown())
				{
					ScrollerAnimator.SetBool("Hidden", true);
					HideScroller();
				}

				if (editAvatarButton.gameObject.activeSelf)
				{
					editAvatarButton.gameObject.SetActive(false);
					StarCountView.SetActive(true);
				}

				ScrollerStarCount.SetBool("Hidden", false);
			}
			else
			{
				if (shouldDisplayEditButton())
				{
					editAvatarButton.gameObject.SetActive(true);
				}

				ScrollerStarCount.SetBool("Hidden", true);

				if (ShoudShowScroller())
				{
					// With four or more children (three or more cells), the scroll position drives
					// AvatarScrollMapper. With fewer, all value-changed listeners are removed.
					if (UserManagerStore.Instance.CurrentUser.Children.Count < 4)
					{
						AvatarScrollRect.onValueChanged.RemoveAllListeners();
					}
					else
					{
						AvatarScrollRect.onValueChanged.AddListener((Vector2 a) =>
						{
							AvatarScrollMapper.SetValue1(AvatarScrollRect.horizontalNormalizedPosition);
						});
					}

					ScrollerAnimator.SetBool("Hidden", false);
					StartCoroutine(ShowScroller());
				}
			}
		}

		IEnumerator ShowStars()
		{
			// After a one-second delay, the star background's alpha rises by 0.05 per frame, about
			// 20 frames to reach full opacity. The count text appears after that.
			StarCountText.gameObject.SetActive(false);

			yield return new WaitForSeconds(1f);

			StarCountView.gameObject.SetActive(true);

			var img = StarCountView.GetComponent<Image>();
			var c = img.color;
			c.a = 0f;
			img.color = c;
			while (c.a < 1.0f)
			{
				c.a += 0.05f;
				img.color = c;
				yield return new WaitForEndOfFrame();
			}

			StarCountText.gameObject.SetActive(true);
		}

		void OpenAvatarEdit()
		{
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_OPEN_CHILD_AVATAR_EDIT));
		}

		private void OnDestroy()
		{
			UserManagerStore.Instance.UnregisterObserver (this);
			CatalogStore.Instance.UnregisterObserver (this);
		}

		public void Refresh(IFluxEvent refreshEvent)
		{
			// Nothing is drawn until a catalog is loaded and the home section is active.
			if (CatalogStore.Instance.catalog == null || !CatalogStore.Instance.currentSection.isHomeSection)
			{
				return;
			}
			else
			{
				avatarRoot.gameObject.SetActive(true);
			}

			// An avatar change only reloads the portrait.
			if (refreshEvent is ChildAvatarChanged)
			{
				ImageHelper.LoadSpriteIntoImage(currentAvatarCell.ImgPortrait, UserManagerStore.Instance.CurrentChild.Avatar.ImgPortrait);
				return;
			}

			if (refreshEvent is ActiveChildChanged)
			{
				// If the active child changes while the picker is open, the picker collapses
				// through the same path as a tap.
				if (IsScrollerBeingShown())
				{
					OnCurrentAvatarCellClicked(currentAvatarCell);
				}
			}

			var currentlySelectedChild = UserManagerStore.Instance.CurrentChild;
			if (currentlySelectedChild == lastDrawnChild)
			{
				return;
			}

			// Different objects with the same ChildID count as the same child.
			if (lastDrawnChild != null && currentlySelectedChild != null && lastDrawnChild.ChildID == currentlySelectedChild.ChildID)
			{
				return;
			}

			if (IsScrollerBeingShown())
			{
				HideScroller();
			}

			var user = UserManagerStore.Instance.CurrentUser;
			if (user.IsGuest)
			{
				lastDrawnChild = UserManagerStore.Instance.CurrentChild;
				ImageHelper.LoadSpriteIntoImage(currentAvatarCell.ImgPortrait, UserManagerStore.Instance.CurrentChild.Avatar.ImgPortrait);
				TextHelper.SetText(currentAvatarCell.TextName, Singleton<MKLanguageManager>.Instance.GetTextValue("GUEST_NAME"));
			}
			else
			{
				lastDrawnChild = UserManagerStore.Instance.CurrentChild;
				currentAvatarCell.TextName.text = lastDrawnChild.Avatar.Name.SetText();
				ImageHelper.LoadSpriteIntoImage(currentAvatarCell.ImgPortrait, lastDrawnChild.Avatar.ImgPortrait);
			}
			// The star count text is rewritten only when the value has changed.
			if(_CurStarCount != UserManagerStore.Instance.CurrentChild.AProgress.CurrentStarCount)
            {
				_CurStarCount = UserManagerStore.Instance.CurrentChild.AProgress.CurrentStarCount;
				StarCountText.text = _CurStarCount.ToString();
			}
		}

		IEnumerator ShowScroller()
		{
			yield return new WaitForEndOfFrame();

			scroller.gameObject.SetActive(true);
			var childrenDict = UserManagerStore.Instance.CurrentUser.Children;
			allChildren.Clear();
			foreach(var pair in childrenDict)
			{
				if (pair.Value.ChildID != UserManagerStore.Instance.CurrentChild.ChildID)
				{
					allChildren.Add(pair.Value);
				}
			}

			scroller.Delegate = this;
			scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
			scroller.ReloadData();
			scroller.ScrollPosition = 0.1f;
			scroller.ScrollPosition = 0.0f;

			if (this.hideWhenScrollerIsOpened != null )
			{
				this.hideWhenScrollerIsOpened.SetTrigger ("Hide");
			}
		}

		bool ShoudShowScroller()
		{
			// Needs at least two children, because the current one is left out of the list.
			return UserManagerStore.Instance.CurrentUser.Children.Count > 1;
		}

		void HideScroller()
		{
			scroller.gameObject.SetActive(false);

			if (this.hideWhenScrollerIsOpened != null )
			{
				this.hideWhenScrollerIsOpened.ResetTrigger ("Hide");
				this.hideWhenScrollerIsOpened.SetTrigger ("Show");
			}

			// Guests never see the edit button, so only non-guests need it hidden and the star
			// count restored.
			if (shouldDisplayEditButton())
			{
				editAvatarButton.gameObject.SetActive(false);

				StarCountView.SetActive(true);
			}
		}

		bool IsScrollerBeingShown()
		{
			return scroller.gameObject.activeSelf;
		}

		bool shouldDisplayEditButton()
		{
			return UserManagerStore.Instance.CurrentUser.IsGuest == false;
		}


		public int GetNumberOfCells(EnhancedScroller scroller)
		{
			return this.allChildren.Count;
		}


		public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
		{
			// Every avatar cell is a fixed 300 units long.
			return 300f;
		}

		public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
		{
			AvatarCell cellView = scroller.GetCellView(CellPrefab) as AvatarCell;
			cellView.name = "Cell " + dataIndex;
			// Cell views are reused, so the click handler is assigned again on each fetch.
			cellView.OnClickAction = OnAvatarCellClicked;
			return cellView;
		}

		void OnAvatarCellClicked(AvatarCell cell)
		{
			var child = cell.Child;
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.USR_SET_ACTIVE_CHILD, child.ChildID));
		}

		private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
		{
			AvatarCell cell = cellView as AvatarCell;
			if (cellView.active)
			{
				// A cell binds to its child by dataIndex when it becomes visible and is cleared
				// when hidden.
				cell.SetData(this.allChildren[cellView.dataIndex],false);
			}
			else
			{
				cell.Clear();
			}
		}
	}
}

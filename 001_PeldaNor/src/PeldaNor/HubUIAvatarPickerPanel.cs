/*
 * Lists the current user's other children, excluding the active one, in an EnhancedScroller;
 * tapping a cell dispatches MK_USR_SET_ACTIVE_CHILD for that child. Show activates the scroller,
 * sets up scroll mapping, and on the next frame rebuilds the list and reloads the scroller with
 * this class as its delegate. Cells get their child data when they become visible and are cleared
 * when hidden. Hide plays the hide animation and deactivates the scroller after 0.25 s.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class HubUIAvatarPickerPanel : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [SerializeField]
        private EnhancedScroller _Scroller;

        [SerializeField]
        private float _CellSize;

        [SerializeField]
        private AvatarCell _CellPrefab;

        [SerializeField]
        private Animator _ScrollerAnimator;

        [SerializeField]
        private ScrollRect _AvatarScrollRect;

        [SerializeField]
        private Scroll_mapping _AvatarScrollMapper;

        private List<Child> _AllChildren;

        void Start()
        {
            _AllChildren = new List<Child>();
        }

        public void Show()
        {
            _Scroller.gameObject.SetActive(true);
            // The count includes the active child, so scroll mapping is wired only when the user
            // has 4 or more children in total.
            if(FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Children.Count < 4)
            {
                _AvatarScrollRect.onValueChanged.RemoveAllListeners();
            }
            else
            {
                _AvatarScrollRect.onValueChanged.AddListener( (Vector2 a) => { _AvatarScrollMapper.SetValue1(_AvatarScrollRect.horizontalNormalizedPosition); });
            }
            StartCoroutine(DoShow());
        }

        public void Hide()
        {
            StartCoroutine(DoHide());
        }

        private IEnumerator DoShow()
        {
            // Waits one frame after activation before animating and loading the data.
            yield return null;
            _ScrollerAnimator.SetBool("Hidden", false);

            _AllChildren.Clear();
            // Rebuilt on every show from the user's children dictionary, skipping the active child
            // by ID.
            foreach (KeyValuePair<int, Child> child in FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Children)
            {
                if(child.Value.ChildID != FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.ChildID)
                {
                    _AllChildren.Add(child.Value);
                }
            }
            // The delegate and visibility callback are set before ReloadData so the scroller
            // queries this instance.
            _Scroller.Delegate = this;
            _Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
            _Scroller.ReloadData();
            _Scroller.RefreshActiveCellViews();
        }

        private IEnumerator DoHide()
        {
            _ScrollerAnimator.SetBool("Hidden", true);
            yield return new WaitForSeconds(0.25f);
            _Scroller.gameObject.SetActive(false);
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // One cell per non-active child; an empty list gives an empty scroller.
            return _AllChildren.Count;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return _CellSize;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Reuses a pooled view of the prefab and only wires the click here; child data is
            // bound in CellViewVisibilityChanged.
            var cellView = scroller.GetCellView(_CellPrefab) as AvatarCell;
            cellView.name = "Cell " + dataIndex;

            cellView.OnClickAction = OnAvatarCellClicked;

            return cellView;
        }

        private void OnAvatarCellClicked(AvatarCell cell)
        {
            var child = cell.Child;
            
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_SET_ACTIVE_CHILD() { ChildID = child.ChildID });
        }

        private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            var cell = cellView as AvatarCell;

            // Visible cells are bound to the child at their data index; hidden ones are cleared.
            if (cellView.active)
            {
                cell.SetData(_AllChildren[cellView.dataIndex], _CellSize, false);
            }
            else
            {
                cell.Clear();
            }
        }
    }
}

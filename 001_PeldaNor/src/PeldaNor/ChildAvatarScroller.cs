/*
 * Avatar picker for the current child that tracks the selection, shows lock state and drives an
 * animator from scroll velocity. SetData stores the list and callback and chooses a start index:
 * either the entry with the given avatar's AvatarID, or, when none is given, the entry matching
 * the child's first unlocked avatar image. Update then reloads, jumps there and selects it. The
 * callback fires on every selection change and when the selected cell leaves view. Each frame,
 * Update also moves a smoothed value toward velocity/2500 at one unit per second and feeds it to
 * the animator.
 */
using System;
using System.Collections.Generic;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using RectTransform = UnityEngine.RectTransform;

namespace PeldaNor
{
    [RequireComponent(typeof(EnhancedScroller))]
    public class ChildAvatarScroller : MonoBehaviour, IEnhancedScrollerDelegate, ICellSelect
    {
        [SerializeField]
        private float _CellSize = 270f;
        [SerializeField]
        private AvatarListCell _CellPrefab;
        [SerializeField]
        private Animator _ScrollerAnimator;
        
        /// <summary>
        /// A value of -1 means no jump is pending; Update consumes any value of 0 or more once.
        /// </summary>
        private int _StartIndex = -1;
        
        private List<AvatarInfo> _CellDataList;
        private AvatarListCell _SAvatarListCell;
        private RectTransform _Rect;
        private bool _Reload;
        private int _SelectedIndex;

        /// <summary>
        /// Invoked without a null check, so SetData must receive a non-null callback before any
        /// selection happens.
        /// </summary>
        private UnityEngine.Events.UnityAction _OnSelectedCallback;
        
        /// <summary>
        /// The smoothed value sent to the animator; it chases _TargetX, which OnScrolled sets.
        /// </summary>
        private float _CurX = 0;
        private float _TargetX = 0;
        
        public EnhancedScroller Scroller { get; private set; }

        public AvatarInfo SelectedAvatarInfo { get; private set; }
        
        public AvatarInfo StartAvatarInfo { get; private set; }

        private void OnEnable()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (Scroller == null)
            {
                Scroller = GetComponent<EnhancedScroller>();
                Scroller.Delegate = this;
                Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
                Scroller.scrollerScrolled = OnScrolled;
                Scroller.scrollerSnapped = ScrollerSnapped;

                gameObject.SetActive(true);
            }
        }

        public void SetData(AvatarInfo aInfo, List<AvatarInfo> aList, UnityEngine.Events.UnityAction callback)
        {
            Initialize();
            _OnSelectedCallback = callback;
            _CellDataList = aList;
            _Reload = true;
            // Stays 0 when no entry matches.
            _StartIndex = 0;
            if (aInfo != null)
            {
                // StartAvatarInfo is the given avatar even if the list has no entry with its
                // AvatarID.
                StartAvatarInfo = aInfo;
                for (int i = 0; i < _CellDataList.Count; i++)
                {
                    if (_CellDataList[i].AvatarID == aInfo.AvatarID)
                    {
                        _StartIndex = i;
                        break;
                    }
                }
            }
            //Current Avatar is None
            else
            {
                // With no avatar given, the list entry matching the first id in
                // UnlockedAvatarImages becomes the start avatar.
                var curAvatarID = FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.UnlockedAvatarImages[0];
                for (int i = 0; i < aList.Count; i++)
                {
                    if (aList[i].AvatarID == curAvatarID)
                    {
                        StartAvatarInfo = aList[i];
                        _StartIndex = i;
                        break;
                    }
                }
            }

            // Cleared so the first SetSelected registers a change and fires the callback; the
            // animator values are reset to rest.
            SelectedAvatarInfo = null;
            _CurX = 0;
            _TargetX = 0;
            _ScrollerAnimator.SetFloat("Direction", 0);
            _ScrollerAnimator.SetFloat("Acceleration", Mathf.Abs(0));
        }

        private void OnScrolled(EnhancedScroller scroller, Vector2 val, float scrollPosition)
        {
            // Scales horizontal velocity into the animator range; for example, a velocity of -5000
            // gives a target of -2.
            _TargetX = scroller.Velocity.x / 2500;
        }
        
        private void Update()
        {
            if (_Reload)
            {
                _Reload = false;
                Scroller.ReloadData();
                if (_Rect == null)
                {
                    _Rect = Scroller.ScrollRect.content.GetComponent<RectTransform>();
                }

                _Rect.anchoredPosition = Vector2.zero;
            }

            if (_StartIndex >= 0)
            {
                _SelectedIndex = _StartIndex;
                Scroller.JumpToDataIndex(_SelectedIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.immediate, 0.0f,
                    () => SetSelected(_SelectedIndex));
                _StartIndex = -1;
            }

            // Moves _CurX toward _TargetX by deltaTime without overshooting. For example, from 0
            // toward 0.5 at deltaTime 0.02 it takes 25 frames.
            if (_TargetX > _CurX)
            {
                if (_CurX + Time.deltaTime > _TargetX)
                {
                    _CurX = _TargetX;
                }
                else
                {
                    _CurX += Time.deltaTime;
                }
            }
            else if (_TargetX < _CurX)
            {
                if (_CurX - Time.deltaTime < _TargetX)
                {
                    _CurX = _TargetX;
                }
                else
                {
                    _CurX -= Time.deltaTime;
                }
            }

            // Direction keeps the sign of the smoothed value; Acceleration gets its magnitude.
            _ScrollerAnimator.SetFloat("Direction", _CurX);
            _ScrollerAnimator.SetFloat("Acceleration", Mathf.Abs(_CurX));
        }

        public void SelectCell(int dataIndex)
        {
            _SelectedIndex = dataIndex;
            Scroller.JumpToDataIndex(_SelectedIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, 0.1f,
                                     () => { SetSelected(_SelectedIndex); });
        }

        /// <summary>
        /// Unlocks the highlighted cell only if it still shows the selected avatar, because pooled
        /// cells can be reused for other data.
        /// </summary>
        public void UpdateUnlock()
        {
            if (SelectedAvatarInfo != null)
            {
                if (_SAvatarListCell != null && _SAvatarListCell.AvatarInfo == SelectedAvatarInfo)
                {
                    _SAvatarListCell.SetLocked(false);
                }
            }
        }

        /// <summary>
        /// Before SetData the list is null and the scroller shows zero cells.
        /// </summary>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return _CellDataList is null ? 0 : _CellDataList.Count;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return _CellSize;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Takes a pooled cell; its data is filled later in CellViewVisibilityChanged.
            var cellView = scroller.GetCellView(_CellPrefab) as AvatarListCell;
            cellView.name = "Cell " + dataIndex;

            return cellView;
        }

        /// <summary>
        /// The user has scrolled within range of a cell being enabled/disabled
        /// </summary>
        /// <param name="cellView">The cell that is effected</param>
        private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            var currentCell = cellView as AvatarListCell;
            if (cellView.active)
            {
                var aInfo = _CellDataList[cellView.dataIndex];
                // The last argument is true when the current child has not unlocked the avatar.
                currentCell.SetData(aInfo, this, cellView.dataIndex, _CellSize, !FluxUnity.FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.IsAvatarUnlocked(aInfo));
            }
            else
            {
                // When the selected avatar's cell scrolls out of view, the selection is cleared
                // and the callback is told.
                if (currentCell.AvatarInfo == SelectedAvatarInfo)
                {
                    SelectedAvatarInfo = null;
                    _OnSelectedCallback.Invoke();
                }
                currentCell.Clear();
            }
        }

        private void ScrollerSnapped(EnhancedScroller scroller, int cellIndex, int dataIndex)
        {
            SetSelected(dataIndex);
        }

        private void SetSelected(int dataIndex)
        {
            // Reference comparison; reselecting the same avatar neither re-fires the callback nor
            // re-highlights.
            if (SelectedAvatarInfo != _CellDataList[dataIndex])
            {
                if (_SAvatarListCell != null)
                {
                    _SAvatarListCell.SetSelected(false);
                }

                SelectedAvatarInfo = _CellDataList[dataIndex];
                // The callback runs before the new cell is highlighted, with SelectedAvatarInfo
                // already updated.
                _OnSelectedCallback.Invoke();

                // Only active cells are searched, so the highlight applies only if the selected
                // cell is currently shown.
                var cellList = Scroller.GetActiveCells();
                for (int i = 0; i < cellList.Count; i++)
                {
                    if (cellList[i].dataIndex == dataIndex)
                    {
                        _SAvatarListCell = cellList[i] as AvatarListCell;
                        _SAvatarListCell.SetSelected(true);
                        break;
                    }
                }
            }
        }
    }
}

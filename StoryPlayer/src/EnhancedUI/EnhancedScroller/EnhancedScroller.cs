/*
 * Cell sizes from the delegate are turned into a list of offsets. The scroll position, kept in
 * _scrollPosition, moves the container and decides which cells are active. Every change of
 * position goes through SetScrollPosition, which wraps or clamps it, moves the container and calls
 * RefreshVisibleCells to recycle views and fetch new ones. Update follows drags by comparing the
 * container position with the one last set, raises the scrolling event, and calls Snap once
 * movement slows. With looping on, the data is laid out three times and the view is kept in the
 * middle copy. Jumps either set the position at once or tween it in a coroutine that StopTween can
 * cut short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer.EnhancedUI.EnhancedScroller
{
	/// <summary>
	/// Recycling scroller: asks its delegate for the number of cells, their sizes and their views,
	/// and keeps only the cells inside the visible window active. Cells are laid out in a
	/// container that is the scroller's first child and the ScrollRect's content.
	/// </summary>
	public class EnhancedScroller : MonoBehaviour
	{
		public enum ScrollDirectionEnum
		{
			Vertical,
			Horizontal
		}

		/// <summary>
		/// Easing of jumps: immediate sets the position at once, and the others are applied per
		/// frame in TweenPosition.
		/// </summary>
		public enum TweenType
		{
			immediate,
			linear,
			easeOutQuad,
			easeInCirc
		}

		public ScrollDirectionEnum scrollDirection = ScrollDirectionEnum.Horizontal;
		public float spacing;
		public RectOffset padding = new RectOffset();
		/// <summary>
		/// Stored behind the Loop property, whose setter also schedules a reload.
		/// </summary>
		[SerializeField]
		private bool loop;
		public bool snapping;
		/// <summary>
		/// Snapping waits until the speed along the scroll axis is at or below this value.
		/// </summary>
		public float snapVelocityThreshold = 100f;
		/// <summary>
		/// Fractions from 0 to 1. The cell under snapWatchOffset of the view is picked, then moved
		/// so that its snapCellCenterOffset point lies at snapJumpToOffset of the view.
		/// </summary>
		public float snapWatchOffset = 0.5f;
		public float snapJumpToOffset = 0.5f;
		public float snapCellCenterOffset = 0.5f;
		public bool snapUseCellSpacing = true;
		public TweenType snapTweenType = TweenType.linear;
		public float snapTweenTime = 0.1f;
		public bool PageSnapping;

		public CellViewVisibilityChangedDelegate cellViewVisibilityChanged;
		public ScrollerScrolledDelegate scrollerScrolled;
		public ScrollerSnappedDelegate scrollerSnapped;
		public ScrollerScrollingChangedDelegate scrollerScrollingChanged;
		public ScrollerTweeningChangedDelegate scrollerTweeningChanged;

		/// <summary>
		/// Velocity along the scroll axis recorded when snapping is prepared; page snapping moves
		/// one cell in its direction, and zero snaps to the nearest cell.
		/// </summary>
		public float PreviousVelocity;

		private IEnhancedScrollerDelegate _delegate;
		private bool _reloadData;
		private ScrollRect _scrollRect;
		private RectTransform _container;
		/// <summary>
		/// Parallel lists with one entry per laid-out cell (three copies of the data when looping):
		/// the cell's size, and its start along the scroll axis with padding and spacing included.
		/// </summary>
		private readonly List<float> _cellSizes = new List<float>();
		private readonly List<float> _cellOffsets = new List<float>();
		/// <summary>
		/// Number of data items from the delegate, not of laid-out cells.
		/// </summary>
		private int _numberOfData;
		private float _scrollPosition;
		/// <summary>
		/// Container position as last set by SetScrollPosition; a difference in Update means the
		/// ScrollRect moved the container.
		/// </summary>
		private float _lastContentPosition;
		/// <summary>
		/// Set when the content moved other than by a tween; Snap and Reset clear it.
		/// </summary>
		private bool _needSnap;
		private bool _scrolling;
		private Coroutine _tweenRoutine;
		/// <summary>
		/// Active views are on screen, each tagged with its cell index; recycled views are inactive
		/// and reused by GetCellView by identifier.
		/// </summary>
		private readonly SmallList<EnhancedScrollerCellView> _activeCellViews = new SmallList<EnhancedScrollerCellView>();
		private readonly List<EnhancedScrollerCellView> _recycledCellViews = new List<EnhancedScrollerCellView>();

		public IEnhancedScrollerDelegate Delegate
		{
			get { return _delegate; }
			// Setting a delegate only marks the data dirty; the reload runs in the next Update.
			set { _delegate = value; _reloadData = true; }
		}

		public ScrollRect ScrollRect
		{
			// Reading this sets up the container first if Awake has not run yet.
			get { Initialize(); return _scrollRect; }
		}

		public bool Loop
		{
			get { return loop; }
			set { loop = value; _reloadData = true; }
		}

		public Vector2 Velocity
		{
			get { return ScrollRect != null ? ScrollRect.velocity : Vector2.zero; }
			set { if (ScrollRect != null) ScrollRect.velocity = value; }
		}

		public float LinearVelocity
		{
			get { return scrollDirection == ScrollDirectionEnum.Vertical ? Velocity.y : Velocity.x; }
		}

		public bool IsTweening { get; private set; }

		public float ScrollRectSize
		{
			get
			{
				// The view size is this object's own rect along the axis, or 0 without a
				// RectTransform.
				var rt = transform as RectTransform;
				if (rt == null) return 0f;
				return scrollDirection == ScrollDirectionEnum.Vertical ? rt.rect.height : rt.rect.width;
			}
		}

		private float PaddingStart { get { return scrollDirection == ScrollDirectionEnum.Vertical ? padding.top : padding.left; } }
		private float PaddingEnd { get { return scrollDirection == ScrollDirectionEnum.Vertical ? padding.bottom : padding.right; } }

		private float TotalSize
		{
			get
			{
				int n = _cellSizes.Count;
				if (n == 0) return PaddingStart + PaddingEnd;
				// Last cell's end plus end padding. For example, padding 10 on each side and two
				// cells of 100 with spacing 5 give offsets 10 and 115 and a total of 225.
				return _cellOffsets[n - 1] + _cellSizes[n - 1] + PaddingEnd;
			}
		}

		public float ScrollSize
		{
			// How far the content can move; zero when everything fits.
			get { return Mathf.Max(0f, TotalSize - ScrollRectSize); }
		}

		public float ScrollPosition
		{
			get { return _scrollPosition; }
			set
			{
				SetScrollPosition(value);
			}
		}

		public float NormalizedScrollPosition
		{
			// 0 when nothing can scroll, which avoids dividing by zero.
			get { float size = ScrollSize; return size > 0f ? _scrollPosition / size : 0f; }
		}

		void Awake()
		{
			Initialize();
		}

		private void Initialize()
		{
			// The container's presence marks that setup is done, so the many callers may run this
			// freely.
			if (_container != null) return;
			_scrollRect = GetComponent<ScrollRect>();
			var go = new GameObject("Container", typeof(RectTransform));
			_container = go.GetComponent<RectTransform>();
			_container.SetParent(transform, false);
			_container.SetAsFirstSibling();
			if (scrollDirection == ScrollDirectionEnum.Vertical)
			{
				go.AddComponent<VerticalLayoutGroup>();
			}
			else
			{
				go.AddComponent<HorizontalLayoutGroup>();
			}
			if (_scrollRect != null)
			{
				// The ScrollRect drags this container, which is how user drags reach Update.
				_scrollRect.content = _container;
			}
		}

		void Update()
		{
			if (_reloadData)
			{
				ReloadData();
			}

			// A drag (or code) that moved the content scrolls the scroller with it.
			float contentPosition = ContentPosition();
			// The threshold tolerates float noise from reading back the position just written.
			if (Mathf.Abs(contentPosition - _lastContentPosition) > 0.001f)
			{
				SetScrollPosition(contentPosition);
				// Movement from a drag asks for a snap; movement made by a tween does not.
				if (!IsTweening) _needSnap = true;
			}

			// Any velocity on the axis or a running tween counts as scrolling; the callback fires
			// only on a change.
			bool scrolling = Mathf.Abs(LinearVelocity) > 0f || IsTweening;
			if (scrolling != _scrolling)
			{
				_scrolling = scrolling;
				if (scrollerScrollingChanged != null) scrollerScrollingChanged(this, scrolling);
			}

			if (snapping && _needSnap && !IsTweening && Mathf.Abs(LinearVelocity) <= snapVelocityThreshold)
			{
				Snap();
			}
		}

		/// <summary>
		/// Rebuilds the cell list from the delegate and shows the cells in the visible window.
		/// </summary>
		public void ReloadData(float scrollPositionFactor = 0)
		{
			Initialize();
			_reloadData = false;
			// Old views go to the pool before the layout is rebuilt, so the delegate can reuse
			// them.
			RecycleAllCells();
			_cellSizes.Clear();
			_cellOffsets.Clear();
			_numberOfData = _delegate == null ? 0 : _delegate.GetNumberOfCells(this);
			// Looping lays the data out three times so there is content on both sides of the
			// middle copy.
			int copies = loop && _numberOfData > 0 ? 3 : 1;
			float offset = PaddingStart;
			for (int c = 0; c < _numberOfData * copies; c++)
			{
				// c % _numberOfData maps each copy back to its data index; with a null delegate
				// the count is 0 and this loop does not run.
				float size = _delegate.GetCellViewSize(this, c % _numberOfData);
				_cellOffsets.Add(offset);
				_cellSizes.Add(size);
				offset += size + spacing;
			}
			var containerSize = _container.sizeDelta;
			if (scrollDirection == ScrollDirectionEnum.Vertical) containerSize.y = TotalSize; else containerSize.x = TotalSize;
			_container.sizeDelta = containerSize;

			// With looping the start is the middle copy's first cell, measured without the start
			// padding. scrollPositionFactor then moves along one copy's length, or along all of
			// ScrollSize without looping.
			float start = loop && _numberOfData > 0 ? _cellOffsets[_numberOfData] - PaddingStart : 0f;
			// A position of -1 makes the new position count as changed, so scrollerScrolled fires
			// even at 0.
			_scrollPosition = -1f;
			SetScrollPosition(start + scrollPositionFactor * (loop && _numberOfData > 0 ? _cellOffsets[_numberOfData] - PaddingStart : ScrollSize));
		}

		/// <summary>
		/// Gets a cell view of the prefab's kind, reusing a recycled one when there is one.
		/// </summary>
		public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
		{
			Initialize();
			EnhancedScrollerCellView cellView = null;
			// Takes the first pooled view with the same identifier out of the pool, skipping
			// destroyed entries.
			for (int i = 0; i < _recycledCellViews.Count; i++)
			{
				if (_recycledCellViews[i] != null && _recycledCellViews[i].cellIdentifier == cellPrefab.cellIdentifier)
				{
					cellView = _recycledCellViews[i];
					_recycledCellViews.RemoveAt(i);
					break;
				}
			}
			if (cellView == null)
			{
				// With no match a new instance is made under the container and tagged with the
				// prefab's identifier so it can be pooled later.
				var go = Instantiate(cellPrefab.gameObject);
				cellView = go.GetComponent<EnhancedScrollerCellView>();
				cellView.cellIdentifier = cellPrefab.cellIdentifier;
				cellView.transform.SetParent(_container, false);
			}
			return cellView;
		}

		public SmallList<EnhancedScrollerCellView> GetActiveCells()
		{
			// The live list itself, which recycling changes.
			return _activeCellViews;
		}

		public void RefreshActiveCellViews()
		{
			for (int i = 0; i < _activeCellViews.Count; i++)
			{
				_activeCellViews[i].RefreshCellView();
			}
		}

		public void ClearRecycled()
		{
			foreach (var cellView in _recycledCellViews)
			{
				if (cellView != null) Destroy(cellView.gameObject);
			}
			_recycledCellViews.Clear();
		}

		/// <summary>
		/// Stops any jump and goes back to the start of the list.
		/// </summary>
		public void Reset()
		{
			StopTween();
			Velocity = Vector2.zero;
			PreviousVelocity = 0;
			_needSnap = false;
			// Returns to the start of the middle copy when looping, otherwise to 0.
			SetScrollPosition(loop && _numberOfData > 0 ? _cellOffsets[_numberOfData] - PaddingStart : 0f);
		}

		/// <summary>
		/// Data index of the cell under the snap watch point (the middle of the view by default).
		/// </summary>
		public int GetCurIndex()
		{
			if (_numberOfData == 0) return 0;
			// The modulo turns a looped cell index into its data index.
			return GetCellIndexAtPosition(_scrollPosition + ScrollRectSize * snapWatchOffset) % _numberOfData;
		}

		/// <summary>
		/// The window of the list that is in view, in the container's coordinates.
		/// </summary>
		public void CalculateStartAndEndPosition(out float startPosition, out float endPosition)
		{
			startPosition = _scrollPosition;
			endPosition = _scrollPosition + ScrollRectSize;
		}

		/// <summary>
		/// Records the fling velocity and stops any jump, before a snap.
		/// </summary>
		public void BeforeSnapping()
		{
			StopTween();
			// Saved here because Snap zeroes the velocity but still needs the fling direction.
			PreviousVelocity = LinearVelocity;
		}

		/// <summary>
		/// Places the given data index at the start of the view at once.
		/// </summary>
		public void UpdateScrollPosition(int dataIndex)
		{
			JumpToDataIndex(dataIndex, 0f, 0f, true, TweenType.immediate, 0f, null);
		}

		/// <summary>
		/// Moves the nearest cell (or, with page snapping, the next cell in the fling direction)
		/// to the snap point and reports it through scrollerSnapped.
		/// </summary>
		public void Snap()
		{
			_needSnap = false;
			if (_numberOfData == 0) return;
			int cellIndex = GetCellIndexAtPosition(_scrollPosition + ScrollRectSize * snapWatchOffset);
			if (PageSnapping && PreviousVelocity != 0)
			{
				// The scroll position rises with positive y velocity but falls with positive x
				// velocity, hence the sign flip; the result is clamped to the laid-out cells.
				int direction = scrollDirection == ScrollDirectionEnum.Vertical ? Math.Sign(PreviousVelocity) : -Math.Sign(PreviousVelocity);
				cellIndex = Mathf.Clamp(cellIndex + direction, 0, _cellSizes.Count - 1);
			}
			PreviousVelocity = 0;
			// Clearing the velocity keeps the ScrollRect's inertia from carrying the view away
			// from the snap target.
			Velocity = Vector2.zero;
			int dataIndex = cellIndex % _numberOfData;
			// The callback reports both the cell index and the data index once the jump or tween
			// ends.
			JumpToCellIndex(cellIndex, snapJumpToOffset, snapCellCenterOffset, snapUseCellSpacing, snapTweenType, snapTweenTime, () =>
			{
				if (scrollerSnapped != null) scrollerSnapped(this, cellIndex, dataIndex);
			});
		}

		/// <summary>
		/// Scrolls so that the point cellOffset (0..1) of the cell lies at scrollerOffset (0..1) of the view.
		/// </summary>
		public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0, float scrollerScaleOffset = 0, bool useSpacing = true,
			TweenType tweenType = TweenType.immediate, float tweenTime = 0f, Action jumpComplete = null)
		{
			if (_numberOfData == 0)
			{
				// With no data the completion callback still runs, so callers waiting on it go on.
				if (jumpComplete != null) jumpComplete();
				return;
			}
			dataIndex = Mathf.Clamp(dataIndex, 0, _numberOfData - 1);
			// Looping targets the middle copy.
			int cellIndex = loop ? dataIndex + _numberOfData : dataIndex;
			JumpToCellIndex(cellIndex, scrollerOffset, scrollerScaleOffset, useSpacing, tweenType, tweenTime, jumpComplete);
		}

		private void JumpToCellIndex(int cellIndex, float scrollerOffset, float cellOffset, bool useSpacing,
			TweenType tweenType, float tweenTime, Action jumpComplete)
		{
			float start = _cellOffsets[cellIndex];
			float length = _cellSizes[cellIndex];
			// With useSpacing the cell's span takes in half the spacing on each side.
			if (useSpacing)
			{
				start -= spacing * 0.5f;
				length += spacing;
			}
			// For a cell at 300 of size 100 with no spacing, cellOffset 0.5, scrollerOffset 0.5
			// and a view of 400, the target is 300 + 50 - 200 = 150, putting the cell's middle at
			// the view's middle.
			float target = start + cellOffset * length - scrollerOffset * ScrollRectSize;
			// Looping positions are not clamped here; SetScrollPosition wraps them.
			if (!loop) target = Mathf.Clamp(target, 0f, ScrollSize);

			// Stopping a running tween here means its completion callback never runs.
			StopTween();
			if (tweenType == TweenType.immediate || tweenTime <= 0f)
			{
				SetScrollPosition(target);
				if (jumpComplete != null) jumpComplete();
				return;
			}
			_tweenRoutine = StartCoroutine(TweenPosition(tweenType, tweenTime, _scrollPosition, target, jumpComplete));
		}

		private IEnumerator TweenPosition(TweenType tweenType, float time, float start, float end, Action tweenComplete)
		{
			SetTweening(true);
			float elapsed = 0f;
			while (elapsed < time)
			{
				elapsed += Time.deltaTime;
				float t = Mathf.Clamp01(elapsed / time);
				switch (tweenType)
				{
					// At t 0.5 easeOutQuad gives 0.75 (fast start) and easeInCirc about 0.13 (slow
					// start); linear keeps t.
					case TweenType.easeOutQuad: t = 1f - (1f - t) * (1f - t); break;
					case TweenType.easeInCirc: t = 1f - Mathf.Sqrt(1f - t * t); break;
				}
				SetScrollPosition(start + (end - start) * t);
				// The last pass does not yield, so the final position is set and the callback runs
				// in the same frame.
				if (elapsed < time) yield return null;
			}
			_tweenRoutine = null;
			SetTweening(false);
			if (tweenComplete != null) tweenComplete();
		}

		private void StopTween()
		{
			if (_tweenRoutine != null)
			{
				StopCoroutine(_tweenRoutine);
				_tweenRoutine = null;
			}
			// Runs even with no coroutine, so the tweening flag and its event are reset in every
			// case.
			SetTweening(false);
		}

		private void SetTweening(bool tweening)
		{
			if (IsTweening == tweening) return;
			IsTweening = tweening;
			if (scrollerTweeningChanged != null) scrollerTweeningChanged(this, tweening);
		}

		private int GetCellIndexAtPosition(float position)
		{
			int n = _cellOffsets.Count;
			if (n == 0) return 0;
			for (int c = 0; c < n; c++)
			{
				// A cell owns its size plus half the spacing after it; a position before the first
				// cell gives 0, and one past the last cell gives the last index.
				if (position < _cellOffsets[c] + _cellSizes[c] + spacing * 0.5f) return c;
			}
			return n - 1;
		}

		private float ContentPosition()
		{
			if (_container == null) return _scrollPosition;
			var p = _container.anchoredPosition;
			// Horizontal content moves left as the position grows, so x is negated; vertical
			// content moves up with it.
			return scrollDirection == ScrollDirectionEnum.Vertical ? p.y : -p.x;
		}

		private void SetScrollPosition(float value)
		{
			Initialize();
			if (loop && _numberOfData > 0)
			{
				// Keep the view inside the middle copy of the looped list.
				float copy = _cellOffsets[_numberOfData] - _cellOffsets[0];
				if (value < _cellOffsets[_numberOfData] - ScrollRectSize) value += copy;
				else if (value > _cellOffsets[_numberOfData * 2]) value -= copy;
			}
			else
			{
				value = Mathf.Clamp(value, 0f, ScrollSize);
			}
			bool changed = Mathf.Abs(value - _scrollPosition) > 0.0001f;
			_scrollPosition = value;

			var p = _container.anchoredPosition;
			if (scrollDirection == ScrollDirectionEnum.Vertical) p.y = value; else p.x = -value;
			_container.anchoredPosition = p;
			// Recorded so that Update does not mistake this move for a drag.
			_lastContentPosition = ContentPosition();

			RefreshVisibleCells();
			if (changed && scrollerScrolled != null)
			{
				scrollerScrolled(this, _scrollRect != null ? _scrollRect.normalizedPosition : Vector2.zero, _scrollPosition);
			}
		}

		/// <summary>
		/// Recycles cells that left the view and asks the delegate for cells that came into it.
		/// With no view size (no layout) every cell counts as visible.
		/// </summary>
		private void RefreshVisibleCells()
		{
			int n = _cellOffsets.Count;
			int first = 0, last = n - 1;
			float viewSize = ScrollRectSize;
			if (viewSize > 0f && n > 0)
			{
				// first and last are the cells under the view's two edges.
				first = GetCellIndexAtPosition(_scrollPosition);
				last = GetCellIndexAtPosition(_scrollPosition + viewSize);
			}

			// Walks backwards because RecycleCell shifts the later entries down.
			for (int i = _activeCellViews.Count - 1; i >= 0; i--)
			{
				var cellView = _activeCellViews[i];
				if (cellView == null || cellView.cellIndex < first || cellView.cellIndex > last)
				{
					RecycleCell(i);
				}
			}

			// Each cell in the window that has no view is requested from the delegate; a null
			// answer leaves that cell empty.
			for (int c = first; c <= last && _delegate != null; c++)
			{
				bool shown = false;
				for (int i = 0; i < _activeCellViews.Count; i++)
				{
					if (_activeCellViews[i].cellIndex == c) { shown = true; break; }
				}
				if (shown) continue;

				int dataIndex = c % _numberOfData;
				var cellView = _delegate.GetCellView(this, dataIndex, c);
				if (cellView == null) continue;
				cellView.cellIndex = c;
				cellView.dataIndex = dataIndex;
				cellView.active = true;
				cellView.transform.SetParent(_container, false);
				var rt = cellView.transform as RectTransform;
				if (rt != null)
				{
					var pos = rt.anchoredPosition;
					var size = rt.sizeDelta;
					// Vertical cells run downward from the top, hence the negated offset.
					if (scrollDirection == ScrollDirectionEnum.Vertical) { pos.y = -_cellOffsets[c]; size.y = _cellSizes[c]; }
					else { pos.x = _cellOffsets[c]; size.x = _cellSizes[c]; }
					rt.anchoredPosition = pos;
					rt.sizeDelta = size;
				}
				cellView.gameObject.SetActive(true);
				_activeCellViews.Add(cellView);
				if (cellViewVisibilityChanged != null) cellViewVisibilityChanged(cellView);
			}
		}

		private void RecycleAllCells()
		{
			for (int i = _activeCellViews.Count - 1; i >= 0; i--)
			{
				RecycleCell(i);
			}
		}

		private void RecycleCell(int activeIndex)
		{
			var cellView = _activeCellViews[activeIndex];
			// Removal keeps the order by shifting the rest down, then clears the freed slot.
			for (int i = activeIndex; i < _activeCellViews.Count - 1; i++)
			{
				_activeCellViews[i] = _activeCellViews[i + 1];
			}
			_activeCellViews.Count--;
			_activeCellViews[_activeCellViews.Count] = null;
			// A destroyed view is only dropped from the list, not pooled.
			if (cellView == null) return;
			cellView.active = false;
			if (cellViewVisibilityChanged != null) cellViewVisibilityChanged(cellView);
			cellView.gameObject.SetActive(false);
			_recycledCellViews.Add(cellView);
		}
	}
}

/*
 * Drives the new-content scroller. Show turns a list of sections into a flat list of header and
 * row records, reloads the scroller, reveals the container and registers itself as the scroller's
 * delegate. The scroller then asks for the cell count, sizes and views, and it reports visibility
 * changes. Those changes are passed to rows so their cards load images and take clicks. The number
 * of cards per row is measured in Start from sample layout objects and used when rows are built,
 * so Show has to be called after Start. Hide plays the closing animation and deactivates the
 * container after it.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor.NewContent
{
    public class HubUINewContentScrollerRenderer : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [SerializeField] private GameObject _Container;
        [SerializeField] private EnhancedScroller _Scroller;
        [SerializeField] private Animator _Animator;

        [SerializeField] private EnhancedScrollerCellView _RowCellViewPrefab;
        [SerializeField] private EnhancedScrollerCellView _HeaderCellViewPrefab;

        [SerializeField] private Button _CloseButton;

        [SerializeField] private RectTransform _ScrollerContainer;
        [SerializeField] private RectTransform _CellItemSample;
        [SerializeField] private HorizontalLayoutGroup _RowHorGroupSample;

        private HubUINewContentItemRenderer _CurrentItemRendererSelected;

        /// <summary>
        /// Flat list in display order: each section's header followed by its rows. Indices here are
        /// the scroller's data indices.
        /// </summary>
        private SmallList<CellData> _Data;

        /// <summary>
        /// Cards per row, set in Start and used as the chunk size in LoadData.
        /// </summary>
        private int _TotalCells;
        private const string SCROLLER_PARAM = "Scroller_ON";
        private const int BASE_CELLS = 3;
        private const int MAX_CELLS = 6;

        private void Start()
        {
            _TotalCells = GetTotalCellsPerRow();
            // Dispatches only while the hub is on the new-content screen, so the button does
            // nothing if another screen is current.
            _CloseButton.onClick.AddListener(() => {
                if (FluxBaseMonoBehaviourStore<HubNavigatorStore>.Instance.CurrentHubScreenState == HubScreenState.NewContent)
                {
                    FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKHubOpenPanel { NewState = HubScreenState.None });
                }
            });
        }

        public void Show(List<SectionData> data)
        {
            LoadData(data);

            // When data is null, LoadData leaves _Data untouched, so the panel opens only if an
            // earlier load left data behind.
            if (_Data != null)
            {
                _Container.SetActive(true);
                _Animator.SetBool(SCROLLER_PARAM, true);

                _CurrentItemRendererSelected = null;

                _Scroller.Delegate = this;
                _Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
            }
        }

        public void Hide()
        {
            _Animator.SetBool(SCROLLER_PARAM, false);
            StartCoroutine(DoHide());
        }

        IEnumerator DoHide()
        {
            // 0.65f is Animation length
            yield return new WaitForSeconds(0.65f);
            _Container.SetActive(false);
        }

        private void LoadData(List<SectionData> data)
        {
            if (data == null)
            {
                return;
            }

            // Built fresh on each load so that rows from a previous Show never remain.
            _Data = new SmallList<CellData>();

            foreach (SectionData sectionData in data)
            {
                // Sections with no items get neither a header nor rows.
                if (sectionData.Items.Count > 0)
                {
                    string headerTitle = sectionData.Section.Title;

                    if (string.IsNullOrEmpty(headerTitle))
                    {
                        headerTitle = sectionData.Section.EnglishTitle;
                    }

                    _Data.Add(new HeaderData(headerTitle));

                    // Splits the section into rows of _TotalCells cards: seven items at three per
                    // row give rows of 3, 3 and 1 items.
                    for (int i = 0; i < sectionData.Items.Count; i += _TotalCells)
                    {
                        List<ItemData> subList = new List<ItemData>();

                        for (int j = i; j < sectionData.Items.Count && j < i + _TotalCells; j++)
                        {
                            subList.Add(new ItemData()
                            {
                                CatalogItem = sectionData.Items[j],
                                SectionItem = sectionData.Section
                            });
                        }

                        _Data.Add(new RowData(subList.ToArray()));
                    }
                }
            }

            // Makes the scroller query the delegate methods below again for the new list.
            _Scroller.ReloadData();
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // Assumes LoadData has already set _Data.
            return _Data.Count;
        }

        private int GetTotalCellsPerRow()
        {
            float scrollerWidth = _ScrollerContainer.rect.width;
            float itemWidth = _CellItemSample.rect.width;
            float spacing = _RowHorGroupSample.spacing;
            float paddingLeft = _RowHorGroupSample.padding.left;

            // Starts at BASE CELLS COUNT
            float availableWidth = scrollerWidth - BASE_CELLS * itemWidth - spacing * 2 - paddingLeft - _Scroller.padding.right;
            // Example: container 1000, card 200, spacing 10, left and right padding 20 each leave
            // 1000 - 600 - 20 - 20 - 20 = 340. One more card plus spacing (210) fits and leaves
            // 130, so the row holds 4. The count never goes below BASE_CELLS or above MAX_CELLS.
            int totalCellsPerRow = BASE_CELLS;

            while (availableWidth >= (itemWidth + spacing) && availableWidth > 0)
            {
                availableWidth -= spacing + itemWidth;
                totalCellsPerRow += 1;

                if (totalCellsPerRow >= MAX_CELLS)
                {
                    break;
                }
            }
            return totalCellsPerRow;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every cell, header or row, is given the sample card's width as its size.
            return _CellItemSample.rect.width;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            HubUINewContentCellView cell;
            // The record type picks the prefab. The scroller recycles views, so SetData has to
            // overwrite whatever the reused view showed before.
            if (_Data[dataIndex] is HeaderData)
            {
                cell = scroller.GetCellView(_HeaderCellViewPrefab) as HubUINewContentCellViewHeader;
                cell.name = "[Header] " + (_Data[dataIndex] as HeaderData).Category;
            }
            else
            {
                cell = scroller.GetCellView(_RowCellViewPrefab) as HubUINewContentCellViewRow;
                cell.name = "[Row] " + dataIndex;
            }

            cell.SetData(_Data[dataIndex]);
            return cell;
        }

        private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            // Headers are ignored; only rows forward visibility to their cards.
            if (cellView is HubUINewContentCellViewRow)
            {
                HubUINewContentCellViewRow row = cellView as HubUINewContentCellViewRow;
                if (cellView.active)
                {
                    row.BecameVisible();
                }
                else
                {
                    row.BecameInvisible();
                }
            }
        }
    }
}

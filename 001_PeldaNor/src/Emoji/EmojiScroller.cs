/*
 * Acts as the EnhancedScroller delegate and lists every emoji in the store's database as an
 * EmojiCard cell. The selected data index gives that cell a 300 slot instead of 200 and a larger
 * card size. SetSelected resizes the visible cards directly, without a reload. Initialize must run
 * before Refresh or GoTo, because it fetches the scroller and the data list. GoTo centers an emoji
 * after a half-second delay.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Emoji {
    [RequireComponent(typeof(EnhancedScroller))]
    public class EmojiScroller : MonoBehaviour, IEnhancedScrollerDelegate {
        public EmojiCard CellPrefab;
        private EnhancedScroller _Scroller;

        private List<EmojiScriptable> _CellDataList;
        private RectTransform _Rect;
        private EmojiCard _SelectedCard;

        /// <summary>
        /// -1 means nothing is selected; it matches no data index.
        /// </summary>
        private int _SelectedIndex = -1;
        public void Initialize() {
            // One-time wiring; later calls only reload the data and reset the position.
            if (_Scroller == null) {
                _Scroller = GetComponent<EnhancedScroller>();
                _Scroller.Delegate = this;
                _Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;
                _Rect = _Scroller.ScrollRect.content.GetComponent<RectTransform>();
                // Cards are aligned to the bottom centre of the row, so a larger selected card
                // grows upward.
                GetComponent<ScrollRect>().content.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.LowerCenter;
            }

            _CellDataList = FluxBaseMonoBehaviourStore<EmojiStore>.Instance.EmojiDatabase.database;


            if (_CellDataList != null) {
                _Scroller.ReloadData();
                // Scrolls the content back to its start after each reload.
                _Rect.anchoredPosition = Vector2.zero;
            }
        }
        /// <summary>
        /// refresh click status
        /// </summary>
        public void Refresh() {
            _Scroller.ReloadData();
        }

        /// <summary>
        /// mark an emoji as selected
        /// </summary>
        public void SetSelected(EmojiScriptable emoji) {
            if (_CellDataList == null) {
                _CellDataList = FluxBaseMonoBehaviourStore<EmojiStore>.Instance.EmojiDatabase.database;
            }
            if (emoji != null) {
                // FindIndex gives -1 for an emoji not in the list; then no card matches and
                // _SelectedIndex becomes -1.
                var index = _CellDataList.FindIndex(x => x == emoji);
                if (_Scroller != null) {
                    var activeCells = _Scroller.GetActiveCells();
                    if (activeCells != null) {
                        for (int i = 0; i < activeCells.Count; i++) {
                            EmojiCard card = activeCells[i] as EmojiCard;
                            if (card.dataIndex == index) {
                                _SelectedCard = card;
                                card.ToggleSelected(true);
                                card.RefreshLockedState();
                            } else if (card.dataIndex == _SelectedIndex) {
                                card.ToggleSelected(false);
                            }
                        }

                    }
                }
                // Stored even when the scroller is missing, so the next bind and GetCellViewSize
                // use the new selection.
                _SelectedIndex = index;
            }
        }


        /// <summary>
        /// center to an emoji
        /// </summary>
        public void GoTo(EmojiScriptable emoji) {
            if (emoji == null) {
                return;
            }
            var index = _CellDataList.FindIndex(x => x == emoji);
            StartCoroutine(JumpToInitialItem(index, 0.5f));
        }


        public void GoTo(string eName) {
            if (string.IsNullOrEmpty(eName)) {
                return;
            }
            // Compares the emoji's own name field, case-sensitively; an unknown name gives index
            // -1.
            var index = _CellDataList.FindIndex(x => x.name.Equals(eName));
            StartCoroutine(JumpToInitialItem(index, 0.5f));
        }


        private IEnumerator JumpToInitialItem(int i = 0, float waitTime = 0) {
            yield return new WaitForSeconds(waitTime);
            // Scroller and cell offsets of 0.5 center the cell in the view, with a 0.5 s linear
            // tween.
            _Scroller.JumpToDataIndex(i, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, 0.5f);
        }

        public int GetNumberOfCells(EnhancedScroller scroller) {
            // Reports zero cells until the list is loaded, so the scroller shows nothing.
            if (_CellDataList == null) {
                return 0;
            }
            return _CellDataList.Count;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
            // The selected cell gets 300 along the scroll axis and every other cell 200, so
            // selection changes appear only after a reload.
            if (dataIndex == _SelectedIndex) {
                return 300f;
            }
            return 200f;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
            // Only picks a view from the prefab and names it; the data is bound in
            // CellViewVisibilityChanged.
            EmojiCard card = scroller.GetCellView(CellPrefab) as EmojiCard;
            card.name = "Cell " + dataIndex;
            return card;
        }

        /// <summary>
        /// Binds a card when it becomes visible and clears it when hidden, so reused cards never
        /// keep old data or click handlers.
        /// </summary>
        private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView) {
            EmojiCard card = cellView as EmojiCard;
            if (cellView.active) {
                card.SetData(_CellDataList[cellView.dataIndex], cellView.dataIndex == _SelectedIndex);
            } else {
                card.Clear();
            }
        }
    }
}

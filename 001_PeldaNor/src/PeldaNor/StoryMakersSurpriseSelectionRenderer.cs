/*
 * Lets the user choose one surprise image from a recycled scrolling grid and returns its image
 * string. Show resets the selection, gathers every unlocked surprise across the store's families
 * followed by the local database entries, and makes this object the scroller's delegate. The
 * scroller then calls GetNumberOfCells, GetCellViewSize and GetCellView to build a title cell
 * followed by rows of item slots. CellViewVisibilityChanged tells the slots when to load or drop
 * their images. The chosen item is kept in _currentSurpriseSelected, so a selection survives its
 * row being recycled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor
{
    public class StoryMakersSurpriseSelectionRenderer :
        MonoBehaviour,
        IEnhancedScrollerDelegate
    {
        public string BoolAnimatorParamString = "Avatar_Selection";

        public EnhancedScroller Scroller;

        public Animator Animator;

        private Action<string> OnSurpriseSelected = delegate (string a) { };

        /// <summary>
        /// The slot currently highlighted. It is cleared when its row scrolls out, because the slot
        /// may be reused for another item.
        /// </summary>
        private StoryMakersSurpriseItemSelectionRenderer currentItemRendererSelected;

        public Button NextButton;

        /// <summary>
        /// The chosen item itself, kept apart from the slots so that GetCellView can highlight it
        /// again when its row comes back.
        /// </summary>
        private SurpriseItem _currentSurpriseSelected = null;

        public GameObject NoToysWarning;
        private List<SurpriseItem> data;

        public EnhancedScrollerCellView TitleCellView;

        public StoryMakersLocalSurpriseDatabase LocalSurpriseDatabase;

        public StoryMakersSurpriseRowRenderer BaseSurpriseRowRenderer;
        public RectTransform SurpriseItemsParent;

        private void Awake()
        {
        }

        public void HideNow()
        {
            gameObject.SetActive(false);
        }

        public void Hide()
        {
            Animator.SetBool(BoolAnimatorParamString, false);
        }

        public void Show(Action<string> OnSurpriseSelected)
        {
            // Reset next button
            _currentSurpriseSelected = null;
            currentItemRendererSelected = null;
            this.OnSurpriseSelected = OnSurpriseSelected;

            // Next stays hidden until OnSurpriseItemSelected runs, so OnNexButtonClicked is
            // reached only after an item has been picked.
            NextButton.gameObject.SetActive(false);
            gameObject.SetActive(true);
            Animator.SetBool(BoolAnimatorParamString, true);
            ShowItems();

            // Set up next button
            NextButton.onClick.RemoveAllListeners();
            NextButton.onClick.AddListener(OnNexButtonClicked);
        }

        private void OnNexButtonClicked()
        {
            OnSurpriseSelected(_currentSurpriseSelected.image);
        }

        private void ShowItems()
        {
            // Unlocked items come first, family by family, then every local surprise. An empty
            // result shows the warning and leaves the scroller untouched.
            data = GetUnlockedPlusLocalSurprisesList();

            bool noSurpriseItemsAvailable = data.Count == 0;

            NoToysWarning.gameObject.SetActive(noSurpriseItemsAvailable);

            if (noSurpriseItemsAvailable)
            {
                return;
            }

            // tell the scroller that this script will be its delegate
            Scroller.Delegate = this;

            // register for the scroller's visibility changing callback
            // this is an alternative to using GetCellViewAtDataIndex
            Scroller.cellViewVisibilityChanged = CellViewVisibilityChanged;

            // tell the scroller to reload now that we have the data
            Scroller.ReloadData();
        }

        private List<SurpriseItem> GetUnlockedPlusLocalSurprisesList()
        {
            return FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.families
                .SelectMany(family => family.ItemList)
                .Where(surpriseItem => surpriseItem.unlocked)
                .Concat(LocalSurpriseDatabase.SurpriseItems)
                .ToList();
        }

        /// <summary>
        /// Moves the highlight from the previous slot to this one, reveals Next, and records the
        /// slot's item as the choice.
        /// </summary>
        public void OnSurpriseItemSelected(StoryMakersSurpriseItemSelectionRenderer surpriseItemRenderer)
        {
            if (currentItemRendererSelected != null && currentItemRendererSelected != surpriseItemRenderer)
            {
                currentItemRendererSelected.UnSelect();
            }

            currentItemRendererSelected = surpriseItemRenderer;

            currentItemRendererSelected.Select();
            NextButton.gameObject.SetActive(true);

            _currentSurpriseSelected = surpriseItemRenderer.CurrentSurprise;
        }

        public void ProcessCloseButtonClick()
        {
            // Passes null when the panel is closed with nothing chosen.
            OnSurpriseSelected(_currentSurpriseSelected != null ? _currentSurpriseSelected.image : null);
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // One extra cell holds the title. For example, 7 items in rows of 3 slots need
            // ceil(7/3) = 3 rows, so 4 cells.
            int dataCount = data.Count;
            int numberOfAdSlotsPerRow = BaseSurpriseRowRenderer.ItemRenderers.Length;
            var numberOfRowsNeeded = (int) UnityEngine.Mathf.Ceil((float) dataCount / numberOfAdSlotsPerRow);
            return numberOfRowsNeeded + 1;
        }

        // this tells the scroller the size that a cell will have for a given data index
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Cell 0 is the title and takes its height from the title view; every other row is a
            // fixed 275 units tall.
            if (dataIndex == 0)
            {
                return TitleCellView.GetComponent<RectTransform>().sizeDelta.y;
            }

            return 275f;
        }

        // this tells the scroller what cell view to use for a given data index

        public EnhancedScrollerCellView GetCellView(
            EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            if (dataIndex == 0)
            {
                return TitleCellView;
            }

            // Shifts past the title cell so that the first row is row 0 of the data.
            dataIndex--;
            StoryMakersSurpriseRowRenderer cellView =
                scroller.GetCellView(BaseSurpriseRowRenderer) as StoryMakersSurpriseRowRenderer;

            // get the starting data index for this row
            int startDataIndex = dataIndex * cellView.ItemRenderers.Length;
            // With 7 items and 3 slots, row 2 starts at item 6. Only slot 0 is shown, since items
            // 7 and 8 are past the last index, 6.
            int lastDataIndex = data.Count - 1;
            // iterate the number of columns in the gallery
            for (int i = 0; i < cellView.ItemRenderers.Length; i++)
            {
                // get the data index for each ad slot in the row
                int thisDataIndex = startDataIndex + i;
                StoryMakersSurpriseItemSelectionRenderer thisSurpriseItemRenderer = cellView.ItemRenderers[i];

                // if the data exists, show it
                bool showView = thisDataIndex <= lastDataIndex;
                thisSurpriseItemRenderer.gameObject.SetActive(showView);

                if (showView)
                {
                    SurpriseItem surprise = data[thisDataIndex];
                    // Compares by reference with the stored choice, so a recycled slot is
                    // highlighted only when it now holds that same item.
                    bool isSelected = _currentSurpriseSelected == surprise;

                    if (isSelected)
                    {
                        currentItemRendererSelected = thisSurpriseItemRenderer;
                    }

                    thisSurpriseItemRenderer.Render(
                        isSelected,
                        surprise,
                        OnSurpriseItemSelected);
                }
            }
            return cellView;
        }

        private void CellViewVisibilityChanged(EnhancedScrollerCellView cellView)
        {
            StoryMakersSurpriseRowRenderer rowRenderer = cellView as StoryMakersSurpriseRowRenderer;

            // The title cell is not a row and has no slots to update.
            if (rowRenderer == null)
            {
                return;
            }

            bool active = cellView.active;

            for (int i = 0; i < rowRenderer.ItemRenderers.Length; i++)
            {
                StoryMakersSurpriseItemSelectionRenderer itemRenderer = rowRenderer.ItemRenderers[i];
                if (active)
                    itemRenderer.BecameVisible();
                else
                {
                    // The slot leaves with its row, so it no longer counts as the highlighted one;
                    // the chosen item itself is kept.
                    if (currentItemRendererSelected == itemRenderer)
                    {
                        currentItemRendererSelected = null;
                    }

                    itemRenderer.BecameInvisible();
                }
            }
        }
    }
}

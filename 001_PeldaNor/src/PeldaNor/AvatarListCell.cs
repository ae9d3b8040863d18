/*
 * Scroller cell for one entry in an avatar picker. SetData shows the portrait, applies
 * LockedMaterial when the entry is locked, sizes the layout, and wires the button to report this
 * cell's data index back to the scroller. Selection state is driven through the animator's
 * "Sellected" bool. A selected cell always shows the plain material, whether it is locked or not.
 */
using UnityEngine;
using UnityEngine.UI;
using StoryPlayer.EnhancedUI.EnhancedScroller;

namespace PeldaNor
{
    public class AvatarListCell : EnhancedScrollerCellView
    {
        public Image ImgPortrait;
        public Animator AvatarAnimator;
        public AvatarInfo AvatarInfo { get; set; }
        public Sprite Placeholder;
        public Material LockedMaterial;
        public Button Button;

        private bool _Locked;
        /// <summary>
        /// The placeholder sprite is assigned before LoadSpriteIntoImage is called. The material
        /// follows the locked flag: locked entries get LockedMaterial, and others get null, meaning
        /// the default.
        /// </summary>
        public void SetData(AvatarInfo aInfo, ICellSelect scroller, int dataIndex, float size, bool locked = false)
        {
            _Locked = locked;
            AvatarInfo = aInfo;
            ImgPortrait.sprite = Placeholder;
            ImageHelper.LoadSpriteIntoImage(ImgPortrait, aInfo.AvatarPortrait);
            if (_Locked)
            {
                ImgPortrait.material = LockedMaterial;
            }
            else
            {
                ImgPortrait.material = null;
            }
            LayoutElement le = this.GetComponent<LayoutElement>();
            if (le != null)
            {
                le.minWidth = le.minHeight = size;
            }
            // Listeners are cleared before a new one is added, because the cell is reused.
            // Otherwise a click would also fire the handlers bound to earlier data indexes.
            Button.onClick.RemoveAllListeners();
            Button.onClick.AddListener(() => { scroller.SelectCell(dataIndex); });
        }

        /// <summary>
        /// Changes only the flag. The material is updated by the next SetSelected(false) or
        /// SetData.
        /// </summary>
        public void SetLocked(bool isLocked)
        {
            _Locked = isLocked;
        }
        public void Clear()
        {
            AvatarAnimator.SetBool("Sellected", false);
        }
        /// <summary>
        /// Selecting always removes the locked material. Deselecting restores it only when _Locked
        /// is set.
        /// </summary>
        public void SetSelected(bool isSelected)
        {
            AvatarAnimator.SetBool("Sellected", isSelected);
            if (isSelected)
            {
                ImgPortrait.material = null;
            }
            else
            {
                if (_Locked)
                {
                    ImgPortrait.material = LockedMaterial;
                }
                else
                {
                    ImgPortrait.material = null;
                }
            }
        }
    }
}

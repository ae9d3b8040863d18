/*
 * Scroller cell for the add slot. Init shows its image at full opacity, and Clear hides it by
 * setting alpha to 0 while keeping the color. OnClick dispatches the avatar-editor view without
 * setting a child.
 */
using UnityEngine;
using UnityEngine.UI;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;

namespace PeldaNor
{
    public class AvatarAddCell : EnhancedScrollerCellView
    {
        public Image AddImage;
        public void Init()
        {
            SetImgAlfa(1f);
        }

        public void Clear()
        {
            SetImgAlfa(0f);
        }
        private void SetImgAlfa(float alfa)
        {
            Color auxColor = AddImage.color;
            auxColor.a = alfa;
            AddImage.color = auxColor;
        }

        public void OnClick() {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_USR_VIEW_AVATAREDITOR());
        }
    }
}

/*
 * A recyclable scroller cell that shows a string and reports taps. SetData fills the text and
 * binds the button to the owner's SelectCell, UpdateColor restyles it, and Clear empties it when
 * it leaves view.
 */
using StoryPlayer.EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaNor 
{
    public class StringPickerCell : EnhancedScrollerCellView
    {
        public Text Text;
        public Button Button;

        public void SetData(string value, ICellSelect scroller, int dataIndex)
        {
            TextHelper.SetText(Text, value, true);
            // A recycled cell would otherwise call SelectCell once for every data index it has
            // shown.
            Button.onClick.RemoveAllListeners();
            Button.onClick.AddListener(() => { scroller.SelectCell(dataIndex); });
        }

        public void UpdateColor(Color c, int fontSize)
        {
            Text.color = c;
            Text.fontSize = fontSize;
        }

        public void Clear()
        {
            Text.text = "";
        }
    }
}

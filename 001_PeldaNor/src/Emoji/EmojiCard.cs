/*
 * A scroller cell that shows one emoji's button sprite and lock overlay and sways while enabled.
 * It sets its size by selection, and on click it dispatches ShowUnlockView for a locked emoji or
 * SelectEmoji otherwise. EmojiScroller binds it with SetData when it becomes visible and empties
 * it with Clear when hidden.
 */
using DG.Tweening;
using StoryPlayer.EnhancedUI.EnhancedScroller;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace Emoji {
    public class EmojiCard : EnhancedScrollerCellView {

        [SerializeField]
        private Image _CardImage;
        [SerializeField]
        private Button _CardButton;
        [SerializeField]
        private GameObject _LockObject;
        private RectTransform _RT;

        public EmojiScriptable EData { get; private set; }

        private LayoutElement _LayoutElement;

        private void OnEnable() {
            if (_RT == null) {
                _RT = GetComponent<RectTransform>();
            }
            // Kill running tweens first so that re-enabling a reused cell does not stack a second
            // rotation loop on top of the first.
            _RT.DOKill();
            RotateLeft();
        }

        private void RotateLeft() {
            // RotateLeft and RotateRight call each other on completion, swinging the card between
            // +10 and -10 degrees around Y at 1.2 seconds per swing, until the tweens are killed.
            _RT.DORotate(new Vector3(0f, 10f, 0f), 1.2f).OnComplete(() => RotateRight());
        }
        private void RotateRight() {
            _RT.DORotate(new Vector3(0f, -10f, 0f), 1.2f).OnComplete(() => RotateLeft());
        }

        public void SetData(EmojiScriptable eData, bool isSelected) {
            EData = eData;
            _CardImage.sprite = eData.buttonSprite;
            // Cells are reused, so old listeners are removed first; otherwise each SetData would
            // add one more click handler.
            _CardButton.onClick.RemoveAllListeners();
            _CardButton.onClick.AddListener(() => {
                // Locked is read when the button is clicked, not when the card is bound, so an
                // unlock after binding changes which action is sent.
                if (eData.Locked) {
                    EMDispatcher.Instance.Dispatch(new ShowUnlockView() { Emoji = EData });
                } else {
                    EMDispatcher.Instance.Dispatch(new SelectEmoji() { Emoji = EData });
                }
            });

            _LockObject.SetActive(eData.Locked);

            ToggleSelected(isSelected);
        }

        /// <summary>
        /// Only the layout minimum changes: 300 by 300 when selected, 100 by 100 otherwise.
        /// </summary>
        public void ToggleSelected(bool isSelected) {
            if(_LayoutElement == null) {
                _LayoutElement = GetComponent<LayoutElement>();
            }
            if (isSelected) {
                _LayoutElement.minWidth = 300f;
                _LayoutElement.minHeight = 300f;
            } else {
                _LayoutElement.minWidth = 100f;
                _LayoutElement.minHeight = 100f;
            }
        }

        public void RefreshLockedState() {
            _LockObject.SetActive(EData.Locked);
        }

        public void Clear() {
            EData = null;
            _CardImage.sprite = null;
            _CardButton.onClick.RemoveAllListeners();
        }
    }
}

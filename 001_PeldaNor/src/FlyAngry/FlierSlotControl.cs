/*
 * Shows one team slot in one of three states. SetLocked shows the lock overlay and the locked
 * sprite with no portrait. Activate shows a flier portrait on the normal sprite. Reset clears the
 * slot. Clicks report the slot's index to the stored callback. A locked slot always reports; an
 * unlocked one reports only after Activate has set it. SetFocus only toggles the arrow animation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using FluxUnity;

namespace FlyAngry
{
    public class FlierSlotControl : MonoBehaviour, IPointerClickHandler
    {
        public Sprite NormalSlot;
        public Sprite LockedSlot;

        public Image SlotImage;
        public Image LockOverlay;
        public Image PortraitHolder;
        public Animator ArrowAnimator;

        private UnityAction<int> _Callback;
        private int _Index;

        public bool IsSet { get; private set; }
        public FlierType FlierType { get; private set; }
        public bool Locked { get; private set; }

        /// <summary>
        /// Leaves IsSet false, but clicks still reach the callback because the Locked branch of
        /// OnPointerClick does not check IsSet.
        /// </summary>
        public void SetLocked(int index, UnityAction<int> callback)
        {
            _Index = index;
            Locked = true;
            LockOverlay.gameObject.SetActive(Locked);
            PortraitHolder.gameObject.SetActive(false);
            _Callback = callback;
            IsSet = false;
            SlotImage.sprite = LockedSlot;
        }

        /// <summary>
        /// Clears only the lock flag and overlay. The sprite, portrait and IsSet stay as they were,
        /// so clicks are ignored until Activate runs.
        /// </summary>
        public void Unlock()
        {
            Locked = false;
            LockOverlay.gameObject.SetActive(Locked);
        }

        public void Activate(Sprite portrait, FlierType fType, int index, UnityAction<int> callback)
        {
            Locked = false;
            LockOverlay.gameObject.SetActive(Locked);
            PortraitHolder.sprite = portrait;
            PortraitHolder.gameObject.SetActive(true);
            SlotImage.sprite = NormalSlot;
            _Callback = callback;
            _Index = index;
            FlierType = fType;
            IsSet = true;
        }

        /// <summary>
        /// The animator parameter is inverted: focus true sets "Hidden" to false.
        /// </summary>
        public void SetFocus(bool value)
        {
            ArrowAnimator.SetBool("Hidden", !value);
        }

        /// <summary>
        /// Drops the callback, so clicks do nothing until the next SetLocked or Activate. SlotImage
        /// keeps whatever sprite it last had.
        /// </summary>
        public void Reset()
        {
            Locked = false;
            LockOverlay.gameObject.SetActive(Locked);
            _Index = -1;
            _Callback = null;
            PortraitHolder.gameObject.SetActive(false);
            IsSet = false;
        }

        /// <summary>
        /// In both branches the callback receives the slot index stored by SetLocked or Activate,
        /// not a flier type.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Locked)
            {
                if(_Callback != null)
                {
                    _Callback(_Index);
                }
            }
            else
            {
                if (_Callback != null && IsSet)
                {
                    _Callback(_Index);
                }
            }
        }
           
    }
}

/*
 * One grid slot in the surprise list, showing an item's artwork, its lock state and a row of stars
 * for earned progress. SetData binds an item, resets the animator to its hidden clip and, when a
 * delay is given, keeps the children hidden. Update then reveals them once that many milliseconds
 * have passed since its first frame. Clicking an unlocked item dispatches MK_SUP_VIEW_ITEM with
 * this cell's world position and hides the stars; Deselect brings them back. A click is ignored
 * while SurpriseryStore already holds a current item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using FluxUnity;
using Sirenix.OdinInspector;

namespace PeldaNor
{
    public class SurpriseCellItem : MonoBehaviour
    {
        /// <summary>
        /// Tints for the first child of each star: StarActive for stars below the item's
        /// UnlockedStars count, StarInactive for the rest.
        /// </summary>
        public static Color StarActive = new Color(0.0f, 0.64f, 0.89f);
        public static Color StarInactive = new Color(0.66f, 0.66f, 0.66f);


        public Image SurpriseImage;
        public Image LockedImage;
        public Animator Animator;
        public List<Image> StarList;

        /// <summary>
        /// Mirrors the id of the last non-null item passed to SetData, shown read-only in the
        /// inspector.
        /// </summary>
        [ReadOnly] public int TestID;

        private Button _Button;
        private SurpriseItem _SItem;
        private RectTransform _RTransform;
        private DateTime _StartTime;
        private int _Delay;
        private bool _HasStarted;
        private SurpriseProgress _SProgress;

        /// <summary>
        /// Re-applies the lock flag and restarts the hidden clip from frame 0 whenever the cell is
        /// re-enabled while it still holds an item.
        /// </summary>
        private void OnEnable()
        {
            
            if (_SItem != null)
            {
                Animator.SetBool("Locked", !_SItem.unlocked);
                Animator.Play("supresary_hidden", -1, 0f);
            }
        }

        public bool IsLinkedToSurprise(SurpriseItem item)
        {
            // No match if SetData has never run, since _SItem is only set there.
            return _SItem != null && _SItem.id == item.id;
        }

        /// <summary>
        /// delay is in milliseconds. With a null item only the children are hidden; _SItem keeps
        /// whatever item it held before.
        /// </summary>
        public void SetData(SurpriseItem sItem, int delay)
        {
            _StartTime = DateTime.Now;
            _Delay = delay;

            if (sItem != null)
                TestID = sItem.id;

            // The button is looked up only while _Button is null, so repeated SetData calls on a
            // reused cell add the click listener once.
            if (_Button == null)
            {
                _Button = GetComponent<Button>();
                _Button.onClick.AddListener(() => OnClick());
            }

            // The locked tint follows the item's family; an empty slot keeps its current tint.
            if (sItem != null)
                LockedImage.color = sItem.Family.GetColor() * 1.1f;


            if (_RTransform == null)
            {
                _RTransform = GetComponent<RectTransform>();
            }

            // Destroys the sprite shown for the previous item before a new one is requested for
            // this cell.
            if (SurpriseImage.sprite != null)
                Destroy(SurpriseImage.sprite);

            SurpriseImage.gameObject.SetActive(false);


            if (sItem != null)
            {
                _SItem = sItem;
                // May be null when the child has no progress for this item; ToggleStars then tints
                // every star as inactive.
                _SProgress = FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.CurrentProgress.GetSurpriseProgress(_SItem.id);

                ImageHelper.LoadSpriteIntoImage(SurpriseImage, sItem.imageDetail, null, SpriteMeshType.FullRect, () => { });

                Animator.SetBool("Locked", !sItem.unlocked);
                Animator.Play("supresary_hidden", -1, 0f);
                // Resetting _HasStarted makes Update restamp the start time on its next frame, so
                // the delay counts from there rather than from this call.
                _HasStarted = false;

                if (delay > 0)
                {
                    ActivateChildren(false);
                }
                else
                {
                    ActivateChildren(true);
                }
            }
            else
            {
                ActivateChildren(false);
            }
        }

        /// <summary>
        /// The first frame after SetData only records the start time. On a later frame, once _Delay
        /// ms have passed, it shows the children and restarts the hidden clip. Zeroing _Delay makes
        /// that happen once. Example: delay 400 reveals the cell about 400 ms after its first
        /// Update.
        /// </summary>
        private void Update()
        {
            if (!_HasStarted)
            {
                _HasStarted = true;
                _StartTime = DateTime.Now;
            }
            else
            {
                if (_Delay > 0 && (DateTime.Now - _StartTime) > TimeSpan.FromMilliseconds(_Delay))
                {
                    ActivateChildren(true);
                    Animator.Play("supresary_hidden", -1, 0f);
                    _Delay = 0;
                }
            }
        }

        public void Clear()
        {
            ActivateChildren(false);
        }

        public void Deselect()
        {
            Animator.SetBool("Selected", false);
            ToggleStars(true);
        }

        private void ActivateChildren(bool value)
        {
            for (var i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(value);
            }

            ToggleStars(value);
        }

        private void OnClick()
        {
            if (_SItem == null || !_SItem.unlocked)
                return;

            if (_RTransform == null)
                return;

            // Only one item can be open at a time: while the store has a current item, further
            // clicks do nothing.
            if (FluxBaseStore<SurpriseryStore>.Instance.CurrentItem != null)
                return;

            // RootPosition is this cell's world position; SurpriseItemView.Open starts its tween
            // there and Close tweens back to it.
            var processed = new SupSelectedItem
            {
                CellItem = this,
                Item = _SItem,
                RootPosition = _RTransform.position,
            };

            Animator.SetBool("Selected", true);
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_VIEW_ITEM {SupSelectedItem = processed});
            ToggleStars(false);
        }

        /// <summary>
        /// Gives an inspector button, and SurpriseScroller.OpenSurprise calls it to open a focused
        /// item as if tapped.
        /// </summary>
        [Button]
        public void SimulateClick()
        {
            OnClick();
        }

        /// <summary>
        /// Hides every star when hiding is requested or the item is missing or locked. Otherwise it
        /// shows each star in white and tints its first child by index. Example: UnlockedStars 2
        /// with three stars gives StarActive, StarActive, StarInactive.
        /// </summary>
        private void ToggleStars(bool visible)
        {
            if (!visible || _SItem == null || !_SItem.unlocked)
            {
                for (var i = 0; i < StarList.Count; i++)
                {
                    StarList[i].gameObject.SetActive(false);
                }
            }
            else
            {
                for (var i = 0; i < StarList.Count; i++)
                {
                    StarList[i].gameObject.SetActive(true);
                    StarList[i].color = Color.white;
                    var plus = StarList[i].transform.GetChild(0).GetComponent<Image>();
                    if (_SProgress != null && i < _SProgress.UnlockedStars)
                    {
                        plus.color = StarActive;
                    }
                    else
                    {
                        plus.color = StarInactive;
                    }
                }
            }
        }
    }
}

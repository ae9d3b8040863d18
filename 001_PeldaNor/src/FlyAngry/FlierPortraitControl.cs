/*
 * Drives one clickable portrait button for a flier type. Initialize pulls the normal and locked
 * sprites from the shared portrait database, stores the two click callbacks and sets the starting
 * count. Reset then switches the locked state from how many birds remain. Clicks go to one
 * callback or the other depending on that state. A pop tween on lock changes and a looping idle
 * shrink share the _Animating flag, so only one scale tween runs at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using FluxUnity;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace FlyAngry
{
    public class FlierPortraitControl : MonoBehaviour, IPointerClickHandler
    {
        public Image PortraitHolder;
        public Text LabelTex;
        public bool IsSet { get; private set; }
        public FlierType FlierType { get; private set; }
        public bool Locked { get; private set; }

        /// <summary>
        /// Called with this portrait's FlierType when it is clicked while unlocked.
        /// </summary>
        private UnityAction <FlierType> _Callback;
        /// <summary>
        /// Called with this portrait's FlierType when it is clicked while locked.
        /// </summary>
        private UnityAction<FlierType> _LockedCallback;

        private Sprite _Portrait;
        private Sprite _LockedPortrait;

        private RectTransform _RT;

        /// <summary>
        /// Set by whichever tween starts first, either the lock pop or the idle shrink, and cleared
        /// when that tween returns to scale 1. The other tween is skipped while it is set.
        /// </summary>
        private bool _Animating;

        /// <summary>
        /// Must run before Reset. Reset goes through ToggleLocked, which needs _RT and both sprites
        /// assigned here. IsSet is raised only after the first Reset, and OnPointerClick ignores
        /// clicks until then.
        /// </summary>
        public void Initialize(FlierType fType, int numBirds, UnityAction<FlierType> callback, UnityAction<FlierType> lockedCallback)
        {
            _RT = GetComponent<RectTransform>();
            
            _Portrait = SingletonScriptableObject<FlierPortraitDB>.Instance.FList[fType].Portrait;
            _LockedPortrait = SingletonScriptableObject<FlierPortraitDB>.Instance.FList[fType].LockedPortrait;
            
            PortraitHolder.sprite = _Portrait;

            this.FlierType = fType;

            _Callback = callback;
            _LockedCallback = lockedCallback;

            Reset(numBirds, 0);

            IsSet = true;

            StartCoroutine(IdleAnimate());
        }
        /// <summary>
        /// Shows the remaining count and locks the portrait once nothing is left. For example,
        /// numBirds 3 and usedBirds 1 shows "2" unlocked, while 3 and 3 shows an empty label and
        /// locks it.
        /// </summary>
        public void Reset(int numBirds, int usedBirds)
        {
            if (numBirds - usedBirds > 0)
            {
                LabelTex.text = (numBirds - usedBirds).ToString();
                ToggleLocked(false);
            }
            else
            {
                LabelTex.text = "";
                ToggleLocked(true);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if(!IsSet)
            {
                return;
            }
            if (!Locked)
            {
                if (_Callback != null)
                {
                    _Callback(FlierType);
                }
            }
            else
            {
                if (_LockedCallback != null)
                {
                    _LockedCallback(FlierType);
                }
            }
        }

        /// <summary>
        /// Swaps the sprite to match the new state and plays a pop: up to 1.15 over 0.25s, then
        /// back to 1 over 0.25s. The pop is skipped if another tween is still running.
        /// </summary>
        private void ToggleLocked(bool val)
        {
            Locked = val;

            if(Locked)
            {
                PortraitHolder.sprite = _LockedPortrait;
            }
            else
            {
                PortraitHolder.sprite = _Portrait;
            }

            if (!_Animating)
            {
                _Animating = true;
                _RT.DOScale(new Vector3(1.15f, 1.15f, 1.15f), 0.25f).OnComplete(() =>
                {
                    _RT.DOScale(Vector3.one, 0.25f).OnComplete(()=>
                    {
                        _Animating = false;
                    });
                });
            }
        }

        /// <summary>
        /// Loops for the component's lifetime. It waits 1.5 to 3.5s, then shrinks to a random 0.8
        /// to 1.0 and grows back over 0.5s each way, unless a lock pop is running.
        /// </summary>
        private IEnumerator IdleAnimate()
        {
            while(true)
            {
                yield return new WaitForSeconds(Random.Range(1.5f, 3.5f));
                if (!_Animating)
                {
                    _Animating = true;
                    float r = Random.Range(0.8f, 1.0f);
                    _RT.DOScale(new Vector3(r, r, r), 0.5f).OnComplete(() =>
                    {
                        _RT.DOScale(Vector3.one, 0.5f).OnComplete(() =>
                        {
                            _Animating = false;
                        });
                    });
                }
            }
        }
    }
}

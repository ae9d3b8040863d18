/*
 * Gathers each Image and Text under this object into a serialized list with its resting scale and
 * a start delay, then pops them in with DOTween when the object is enabled and pops them out on
 * request. GetComponents fills the list by walking the hierarchy depth first. OnEnable collapses
 * each entry to zero scale and then starts the staggered grow-and-settle sequence. The close
 * methods and the chained Animate(int) read the same list, so it has to be gathered before the
 * object is enabled or closed.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using System.Collections.Generic;

namespace FlyAngry
{
    /// <summary>
    /// Pops the images and texts of a popup in and out with staggered scale animations
    /// </summary>
    public class PopupAnimator : MonoBehaviour
    {
        /// <summary>
        /// Filled by GetComponents and stored as serialized data, so the captured resting scales
        /// and delays are reused on every enable instead of being read again.
        /// </summary>
        public List<AnimationComponentInfo> _ComponentList;

        /// <summary>
        /// Unity callback which is called when the component is enabled
        /// </summary>
        private void OnEnable()
        {
            // Collapsing to zero first makes each element grow from nothing before Animate brings
            // it back to its stored Scale.
            Reset();
            Animate();
        }

        /// <summary>
        /// Unity callback which is called once per frame
        /// </summary>
        private void Update()
        {
        }

        /// <summary>
        /// Gather info about all animatable components in the object and its children
        /// </summary>
        [ShowInInspector]
        private void GetComponents()
        {
            _ComponentList = new List<AnimationComponentInfo>();
            GetAllComponents(transform, 0);
        }

        /// <summary>
        /// Gather info about all animatable components in the object and its children
        /// </summary>
        /// <param name="cTrans">Current transform being processed</param>
        /// <param name="delay">Animation delay accumulated so far</param>
        private void GetAllComponents(Transform cTrans, float delay)
        {
            for (int j = 0; j < cTrans.childCount; j++)
            {
                GameObject child = cTrans.GetChild(j).gameObject;
                RectTransform rt = child.GetComponent<RectTransform>();

                // A child without a RectTransform is skipped together with its whole subtree,
                // because the recursion below is never reached for it.
                if (rt == null)
                {
                    continue;
                }

                // cDelay is this child's own start time, while the shared delay is raised only
                // after it, so later siblings and descendants inherit the running total.
                float cDelay = delay + Random.Range(0.5f, 0.2f);

                Image img = child.GetComponent<Image>();
                if (img != null)
                {
                    _ComponentList.Add(new AnimationComponentInfo()
                    {
                        Component = img,
                        RectTransform = rt,
                        Scale = rt.localScale,
                        Delay = cDelay
                    });
                }
                else
                {
                    Text txt = child.GetComponent<Text>();
                    if (txt != null)
                    {
                        _ComponentList.Add(new AnimationComponentInfo()
                        {
                            Component = txt,
                            RectTransform = rt,
                            Scale = rt.localScale,
                            Delay = cDelay
                        });
                    }
                }

                // Each child pushes later siblings back by 0.15 to 0.25 s, whether or not it held
                // an Image or Text. With children A and B and an increment of 0.2, A starts at 0
                // plus its offset, A's children count from 0.2, and B starts at 0.2 plus its
                // offset.
                delay += Random.Range(0.15f, 0.25f);

                GetAllComponents(child.transform, delay);
            }
        }

        /// <summary>
        /// Reset all gathered components
        /// </summary>
        private void Reset()
        {
            if (_ComponentList == null)
            {
                return;
            }

            foreach (var cInfo in _ComponentList)
            {
                cInfo.RectTransform.localScale = Vector3.zero;
            }
        }

        /// <summary>
        /// Scale all gathered components in, each after its own delay
        /// </summary>
        [ShowInInspector]
        private void Animate()
        {
            Sequence seq = DOTween.Sequence();
            // Insert places each tween at its absolute Delay from the sequence start. A Scale of
            // (1,1,1) grows to (1.2,1.2,1.2) in 0.15 s, then the completion callback starts a
            // separate 0.15 s tween back to (1,1,1) outside the sequence.
            foreach (var cInfo in _ComponentList)
            {
                Vector3 inScale = cInfo.Scale * 1.2f;

                seq.Insert(cInfo.Delay, cInfo.RectTransform.DOScale(inScale, 0.15f).OnComplete(() => {
                    cInfo.RectTransform.DOScale(cInfo.Scale, 0.15f);
                }));

            }
            seq.Play();
        }

        public void AnimateClose()
        {
            // Every entry closes at the same moment with no stagger: 0.15 s up to 1.2 times its
            // resting scale, then 0.15 s down to zero.
            foreach (var cInfo in _ComponentList)
            {
                Vector3 inScale = cInfo.Scale * 1.2f;

                cInfo.RectTransform.DOScale(inScale, 0.15f).OnComplete(() =>
                {
                    cInfo.RectTransform.DOScale(Vector3.zero, 0.15f);
                });
            }
        }

        public void AnimateClose(UnityAction onEnd)
        {
            foreach (var cInfo in _ComponentList)
            {
                Vector3 inScale = cInfo.Scale * 1.2f;

                // onEnd is attached to each entry's final tween, so it runs once per entry, about
                // 0.3 s after the call, and not at all when the list is empty.
                cInfo.RectTransform.DOScale(inScale, 0.15f).OnComplete(() =>
                {
                    cInfo.RectTransform.DOScale(Vector3.zero, 0.15f).OnComplete(() => {
                        if (onEnd != null)
                        {
                            onEnd();
                        }
                    });
                });
            }
        }

        private void Animate(int index)
        {
            if (_ComponentList == null || _ComponentList.Count == 0 || _ComponentList.Count <= index)
            {
                return;
            }

            Vector3 inScale = _ComponentList[index].Scale * 1.2f;

            Debug.LogError("S1: " + inScale + " S2: " + _ComponentList[index].Scale);
            // Pops one entry at a time, 0.2 s up and 0.2 s back, and starts the next index only
            // after this one has settled; the guard above ends the chain at the list length.
            _ComponentList[index].RectTransform.DOScale(inScale, 0.2f).OnComplete(() => {
                _ComponentList[index].RectTransform.DOScale(_ComponentList[index].Scale, 0.2f).OnComplete(() => {
                    Animate(index + 1);
                });
            });
        }
    }

    [System.Serializable]
    public class AnimationComponentInfo
    {
        public Component Component;
        public RectTransform RectTransform;
        public Vector3 Scale;
        public float Delay;
    }
}

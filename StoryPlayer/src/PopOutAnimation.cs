/*
 * Shrinks the object to zero scale with a back ease after Delay, and returns the tween so callers
 * can chain on it or wait for it.
 */
using DG.Tweening;
using UnityEngine;

namespace StoryPlayer
{
    public class PopOutAnimation : MonoBehaviour
    {
        public float Delay = 0f;
        public Tween PerformAnimation()
        {
            return transform.DOScale(0.0f, 0.4f).SetEase(Ease.InBack).SetDelay(Delay);
        }
    }
}

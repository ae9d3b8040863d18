/*
 * Pops an object into view each time it is enabled. The x and y scale are set to zero, keeping z,
 * and then tweened back to 1 after Delay seconds.
 */
using DG.Tweening;
using UnityEngine;

namespace StoryPlayer
{
    public class PopInAnimation : MonoBehaviour
    {
        public float Delay = 0f;
        
        public Tween PerformAnimation()
        {
            return transform.DOScale(1.0f, 0.4f).SetEase(Ease.OutBack).SetDelay(Delay);
        }

        private void OnEnable()
        {
            Vector3 scale = transform.localScale;
            scale.x = 0;
            scale.y = 0;
            transform.localScale = scale;
            PerformAnimation();
        }
    }
}

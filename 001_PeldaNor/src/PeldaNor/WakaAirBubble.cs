/*
 * A bubble that adds no score and, when its special effect runs, pushes nearby bubbles directly
 * away from itself.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNor
{
    public class WakaAirBubble : BaseWakaBubble
    {
        public LayerMask PushMask;

        public UnityEvent OnEffectActivated;

        public override bool IncreasesScore()
        {
            return false;
        }

        protected override void DoSpecial()
        {
            OnEffectActivated.Invoke();
            var pushForce = 200f;

            // Collects colliders on PushMask within 200 units of the world position. The push
            // target below is worked out in anchored UI coordinates.
            var sucked = Physics2D.OverlapCircleAll(transform.position, pushForce, PushMask);

            foreach (var collider2ds in sucked)
            {
                var bubble = collider2ds.GetComponent<BaseWakaBubble>();
                if (bubble != null)
                {
                    // This bubble can appear in its own overlap results, so it is skipped.
                    if (bubble != this)
                    {
                        // Direction from this bubble to the other, scaled to length 1. Example:
                        // the other bubble is offset (30,40), which gives (0.6,0.8). The target is
                        // moved by 300, to (210,280).
                        var diff = bubble.RTransform.anchoredPosition - RTransform.anchoredPosition;
                        var diffNormalized = diff / diff.magnitude;
                        var pos = bubble.RTransform.anchoredPosition + diffNormalized * pushForce * 1.5f;
                        bubble.Push(pos);
                    }
                }
            }
        }
    }
}

/*
 * A bubble that adds no score and, when its special effect runs, pulls nearby bubbles toward
 * itself.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaNor
{
    public class WakaVortexBubble : BaseWakaBubble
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

            // The same 200-unit overlap on PushMask as the air bubble.
            var sucked = Physics2D.OverlapCircleAll(transform.position, pushForce, PushMask);

            foreach (var collider2ds in sucked)
            {
                var bubble = collider2ds.GetComponent<BaseWakaBubble>();
                if (bubble != null)
                {
                    if (bubble != this)
                    {
                        // The direction points from the other bubble toward this one, the reverse
                        // of the air bubble. Example: a bubble offset (30,40) gets direction
                        // (-0.6,-0.8). It is moved by 300, to (-150,-200), which is past the
                        // vortex on the far side.
                        var diff = RTransform.anchoredPosition - bubble.RTransform.anchoredPosition;
                        var diffNormalized = diff / diff.magnitude;
                        var pos = bubble.RTransform.anchoredPosition + diffNormalized * pushForce*1.5f;
                        bubble.Push(pos);
                    }
                }
            }
        }
    }
}

/*
 * Flies a star to a local target over two seconds, then dispatches a star-replenish action, which
 * the store turns into ten bubbles, and recycles itself.
 */
using DG.Tweening;
using FluxUnity;
using PeldaNor;
using UnityEngine;

namespace PeldaNor
{
    public class StarTrailHandler : MonoBehaviour
    {
        public void MoveTo(Vector3 target)
        {
            transform.DOLocalMove(target, 2f).SetEase(Ease.OutSine).OnComplete(OnMoveComplete);
        }

        private void OnMoveComplete()
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_BUBBLE_STAR_REPLENISH());
            ObjectFactory.Instance.Recycle(this, 0f);
        }
    }
}

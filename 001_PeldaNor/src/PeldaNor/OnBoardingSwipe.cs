/*
 * Reports the user's first content swipe: a finished drag dispatches MK_ONB_SWIPED_CONTENT until
 * the store records the swipe.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using FluxUnity;
using PeldaNor;

namespace PeldaNor
{
    public class OnBoardingSwipe : MonoBehaviour, IEndDragHandler
    {
        // Use this for initialization
        void Start()
        {
            if(FluxBaseStore<OnBoardingStore>.Instance.HasSwipedContent)
                enabled = false;
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            // Checked on each drag end, since the flag may become true after Start ran.
            if(!FluxBaseStore<OnBoardingStore>.Instance.HasSwipedContent)
            {
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ONB_SWIPED_CONTENT());
            }
        }
    }
}

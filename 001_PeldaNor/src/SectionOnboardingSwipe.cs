/*
 * Reports the first end of a drag on the section content as ONBOARDING_SWIPED_CONTENT, while the
 * store says no swipe has been made yet.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using PeldaNor;

using Flux;

public class SectionOnBoardingSwipe : MonoBehaviour, IEndDragHandler
{
    void Start()
    {
		if (OnBoardingStore.Instance.HasSwipedContent)
		{
			enabled = false;
		}
    }


	public void OnEndDrag(PointerEventData eventData)
	{
		 if (!OnBoardingStore.Instance.HasSwipedContent)
		 {
			FluxDispatcher.Instance.Dispatch(new FluxAction(FluxActionType.ONBOARDING_SWIPED_CONTENT, null));
		}
	}
}

/*
 * Waits for one StoryTrigger and calls OnTrigger when it fires: after a delay on entering the
 * page, on a matching pointer event, or when a named sibling element finishes its last animation.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

using System.Collections.Generic;
using PeldaNor.StoryPlayer;
namespace StoryPlayer {
	public class StoryTriggerDetector : MonoBehaviour, 
		IPointerClickHandler,
		IPointerDownHandler,
		IPointerUpHandler
		
	{

		/// <summary>
		/// Defaults to an empty action so it can be invoked before anyone assigns it.
		/// </summary>
		public Action OnTrigger = () => {};

		public StoryTrigger currentTrigger;

		public void WaitForTrigger(StoryTrigger Trigger) {
			currentTrigger = Trigger;

			if (Trigger.Type == StoryTriggerType.OnEnterPage) {
				// Invoke looks the method up by name, so renaming Trigger breaks this without a
				// compile error.
				Invoke("Trigger", Trigger.DelayInSeconds);
			}

			if (
				Trigger.Type == StoryTriggerType.OnClick
				||
				Trigger.Type == StoryTriggerType.OnTouchDown
				||
				Trigger.Type == StoryTriggerType.OnTouchUp
			) {
				EnsureThatPointerDownCanBeReceived();
			}

			if (Trigger.Type == StoryTriggerType.OnSiblingElementFinishedAnimating)
			{
				StartCoroutine(WaitForElementToFinishAnimations(Trigger.SiblingElement.ElementId));
			}
		}

		private IEnumerator WaitForElementToFinishAnimations(string elementId)
		{
			// The page renderer is captured once and polled each frame by id, because the
			// sibling's renderer may not exist yet; at least one frame passes even when it is
			// found at once.
			StoryPageRenderer currentPageRenderer = StoryPageRenderer.CurrentPageRenderer;
			StoryElementRenderer elementRenderer;
			do 
			{
				elementRenderer = currentPageRenderer.GetElementRenderer(elementId);
				yield return null;
			}
			while (elementRenderer == null);
			// Subscribes the delegate OnTrigger holds at this moment; a later reassignment of
			// OnTrigger is not seen by this subscription.
			elementRenderer.OnLastAnimationFinished += OnTrigger;
		}

		#region IPointerDownHandler implementation

		public void OnPointerDown (PointerEventData eventData)
		{
			InvokeTriggerIfIs(StoryTriggerType.OnTouchDown);
		}

		#endregion

		#region IPointerUpHandler implementation

		public void OnPointerUp (PointerEventData eventData)
		{
			InvokeTriggerIfIs(StoryTriggerType.OnTouchUp);
		}

		#endregion

		#region IPointerClickHandler implementation

		public void OnPointerClick (PointerEventData eventData)
		{
			InvokeTriggerIfIs(StoryTriggerType.OnClick);
		}

		#endregion

		void Trigger() {
			OnTrigger();
		}

		private void InvokeTriggerIfIs(StoryTriggerType triggerType)
		{
			if(currentTrigger.Type == triggerType)
				OnTrigger();
		}

		//to receive onpointerdown even if image has no tint...
		private void EnsureThatPointerDownCanBeReceived()
		{
			Image graphic = gameObject.GetComponent<Image>();
			if(graphic != null)
			{
				graphic.raycastTarget = true;
			}
		}
	}
}

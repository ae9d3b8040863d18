using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace PeldaNor.StoryPlayer
{
	//Responsible for detecting events and when to execute a story action
	public class StoryTriggerDetector : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		public System.Action OnTrigger = delegate {};
		public StoryTrigger currentTrigger;

		/// <summary>
		/// Replaces the trigger on each call. OnEnterPage fires once after Delay milliseconds through
		/// Invoke by method name, so Trigger must keep that name.
		/// </summary>
		public void WaitForTrigger (StoryTrigger Trigger)
		{
			currentTrigger = Trigger;

			if (Trigger.Type == StoryTriggerType.OnEnterPage)
				this.Invoke("Trigger", Trigger.DelayInSeconds);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			InvokeTriggerIfIs (StoryTriggerType.OnTouchDown);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			InvokeTriggerIfIs (StoryTriggerType.OnTouchUp);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			InvokeTriggerIfIs (StoryTriggerType.OnClick);
		}

		void Trigger()
		{
			OnTrigger ();
		}

		/// <summary>
		/// Pointer events fire only when they match the current trigger's type.
		/// </summary>
		void InvokeTriggerIfIs(StoryTriggerType triggerType)
		{
			if (currentTrigger.Type == triggerType)
				OnTrigger ();
		}
	}
}

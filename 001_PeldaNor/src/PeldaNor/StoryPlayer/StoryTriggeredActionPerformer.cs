/*
 * Pairs one story action with a trigger detector added to its own object, so the action runs each
 * time the configured trigger fires. SetupAction replaces both the action and the trigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace PeldaNor.StoryPlayer
{
	//Responsible for waiting for a trigger and performing their trigger action
	public class StoryTriggeredActionPerformer : MonoBehaviour
	{
		StoryTriggerDetector TriggerDetector;
		StoryAction CurrentAction;

		void Awake()
		{
			TriggerDetector = gameObject.AddComponent<StoryTriggerDetector>();
			TriggerDetector.OnTrigger += OnTrigger;
		}

		public void SetupAction(StoryTriggeredAction TriggeredAction)
		{
			CurrentAction = TriggeredAction.Action;
			TriggerDetector.WaitForTrigger(TriggeredAction.Trigger);
		}

		void OnTrigger()
		{
			StoryPlayerLogger.LogInfo("Perfoming action " + CurrentAction);
			CurrentAction.Perform ();
		}
	}
}

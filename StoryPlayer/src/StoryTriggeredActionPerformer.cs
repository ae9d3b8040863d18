/*
 * Adds either a toy detector or a pointer and page trigger detector to this object, subscribes to
 * its OnTrigger event and performs the stored action whenever it fires.
 */
using System;
using StoryPlayer;
using UnityEngine;
using PeldaNor.StoryPlayer;
namespace StoryPlayer
{
	public class StoryTriggeredActionPerformer : MonoBehaviour
	{
		StoryTriggerDetector TriggerDetector;
		StoryToyDetector ToyDetector;

		StoryAction CurrentAction;

		public void SetupAction(StoryTriggeredAction TriggeredAction, bool isToy = false) {
			CurrentAction = TriggeredAction.Action;
			// isToy defaults to false, so callers get the pointer and page trigger detector unless
			// they ask for the toy detector.
			if (isToy) {
				ToyDetector = gameObject.AddComponent<StoryToyDetector>();
				ToyDetector.OnTrigger += OnTrigger;
				ToyDetector.WaitForTrigger(TriggeredAction.Trigger);
			} else {
				TriggerDetector = gameObject.AddComponent<StoryTriggerDetector>();
				TriggerDetector.OnTrigger += OnTrigger;
				TriggerDetector.WaitForTrigger(TriggeredAction.Trigger);
			}
		}

		
		void OnTrigger()
		{
			// The source is told apart only by whether a toy detector exists.
			StoryPlayerLogger.LogInfo("Performing action From " + ((ToyDetector == null) ? "Click" : "From Toy") + ": " + CurrentAction);
			CurrentAction.Perform();
		}

	}
}

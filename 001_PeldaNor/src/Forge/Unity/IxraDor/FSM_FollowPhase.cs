/*
 * Runs the follow phase of a round. On entry it takes the player, the level parameters and the
 * target fish from the game manager, starts the follow, and subscribes to UI, fish and
 * game-manager events that it removes again on exit. A camera press checks whether the target fish
 * is in the shot and in the required pose, sets the status to Won if so, and runs a shot coroutine
 * that either moves on or re-enables the button after a cooldown. Each pose the target starts may
 * let one weighted NPC fish spoil the shot, with timing fitted to the pose. The pause state zeroes
 * the FSM delta time that every timed wait here uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_FollowPhase : FSM_Base
    {
        private Player        player;
        private GameUI        ui;
        private GameManager   gameManager;
        private LevelsTable.LevelParameters       levelParameters;
        private Fish          targetFish;
        /// <summary>
        /// True from the start in the Normal version; otherwise it is driven by the target fish's
        /// onReadyToBeCaught event, and it decides whether the camera button comes back after a
        /// missed shot.
        /// </summary>
        private bool          targetReadyToBeCaught;
        /// <summary>
        /// One entry per NPC fish, rebuilt on each state entry with weight 1; a fish's weight is
        /// divided each time it is picked to spoil, so repeat picks grow less likely.
        /// </summary>
        private List<WeightedFish> weightedFishes = new List<WeightedFish>();

        private GeneralSettings generalSettings;

        private bool    isPaused;
        /// <summary>
        /// Non-null while a shot sequence runs; it blocks a second camera press and stops
        /// OnTargetReadyToBeCaught from enabling the button mid-sequence.
        /// </summary>
        private Coroutine cameraShotCoroutine;

        private ApplicationController.GameVersionType gameVersionType;

		#region Fields

		/// <summary>
		/// Set just before RenderPhoto and cleared by the UI's onRenderComplete; the shot coroutine
		/// waits on it before showing feedback.
		/// </summary>
		private bool isRendering;

		#endregion

		protected override bool IsImplemented { get => true; }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            gameManager = GameManager.GetInstance();
			var ac = ApplicationController.GetInstance();
			generalSettings = ApplicationController.GetInstance().GetGeneralSettings();

			// Needs gameManager, which is assigned just above, because it reads the fish list from
			// it.
			InitWeightedFish();

			player                  = gameManager.GetPlayer();
            levelParameters         = gameManager.GetLevelParameters();
            gameManager.StartFollow();
            targetFish              = gameManager.GetTargetFishTransform().GetComponent<Fish>();
            targetFish.onPoseStarted  += OnPoseStarted;
            ui                      = ac.GetRootUI() as GameUI;
            ui.onCameraButtonPressed    += OnCameraButtonPressed;
            ui.onBackButtonPressed      += OnBackButtonPressed;
            ui.onQuitPopupConfirmed     += OnQuitPopupConfirmed;
            ui.onInfoButtonPressed      += OnInfoButtonPressed;
            ui.GetTutorialPopup().onCloseButtonPressed += OnTutorialCloseButtonPressed;
            ui.onRenderComplete         += OnRenderComplete;
            ui.onCardPanelOpened        += OnCardPanelOpened;
            ui.onCardPanelClosed        += OnCardPanelClosed;
            gameManager.onFollowFinished += OnFollowFinished;
            gameManager.onPauseChanged  += SetPause;

            ui.SetSight(true);
          
            gameVersionType = ac.GetGameVersionType();
            // In the Normal version the button is usable at once; other versions start with it
            // disabled until the target reports it is ready.
            ui.SetCameraButtonEnabled(gameVersionType == ApplicationController.GameVersionType.Normal);

            targetReadyToBeCaught   = gameVersionType == ApplicationController.GameVersionType.Normal;
            if (!targetReadyToBeCaught)
            {
                targetFish.onReadyToBeCaught += OnTargetReadyToBeCaught;
            }

            isPaused = false;
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The coroutine runs on the game manager rather than on this state, so it is stopped
            // here to keep it from touching the UI or firing a transition after exit.
            if (cameraShotCoroutine != null) { gameManager.StopCoroutine(cameraShotCoroutine); cameraShotCoroutine = null; }
            ui.SetCameraButtonEnabled(false);
            ui.onCameraButtonPressed -= OnCameraButtonPressed;
            gameManager.onFollowFinished -= OnFollowFinished;
            gameManager.onPauseChanged -= SetPause;
            ui.onBackButtonPressed -= OnBackButtonPressed;
            ui.onQuitPopupConfirmed -= OnQuitPopupConfirmed;
            ui.onInfoButtonPressed -= OnInfoButtonPressed;
            ui.onCardPanelOpened -= OnCardPanelOpened;
            ui.onCardPanelClosed -= OnCardPanelClosed;
            targetFish.onPoseStarted -= OnPoseStarted;
            // Mirrors the conditional subscription in OnStateEnter.
            if (gameVersionType != ApplicationController.GameVersionType.Normal)
            {
                targetFish.onReadyToBeCaught -= OnTargetReadyToBeCaught;
            }
            ui.onRenderComplete         -= OnRenderComplete;
            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        private void OnCameraButtonPressed()
        {
            // Ignores presses while a shot sequence is still running.
            if (cameraShotCoroutine != null) { return; }
            var collidingFishes = player.GetCollidingTargetList();
            // An empty shot is only logged; the sequence below still runs and ends as a miss.
            if (collidingFishes.Count == 0) { CustomLog.Log("There's no fishes in the shot"); }

            foreach (var fish in collidingFishes)
            {
                // Only the target fish can win; other fish caught in the shot are ignored.
                if (fish.gameObject == gameManager.GetTargetFishTransform().gameObject)
                {
                    if (gameVersionType == ApplicationController.GameVersionType.Normal)
                    {
                        if (fish.IsInRightPose())
                        {
                            CustomLog.Log("Fish is in the right pose");
                            gameManager.SetStatus(GameManager.GameStatus.Won);
                        }
                        else
                        {
                            CustomLog.Log("Fish is not in right pose");
                        }
                    }
                    else
                    {
                        if (fish.IsInEasyRightPose())
                        {
                            gameManager.SetStatus(GameManager.GameStatus.Won);
                        }
                    }
                }
            }

            // The status is set above before the coroutine starts, so its win check sees Won.
            cameraShotCoroutine = GameManager.GetInstance().StartCoroutine(CameraShot_Coroutine());
        }

        private IEnumerator CameraShot_Coroutine()
        {
            float   time = 0;
            // Disable button
            ui.SetCameraButtonEnabled(false);

			// Render Photo     
			isRendering = true;
			ui.RenderPhoto();

            // Trigger shutterAnim
			ui.TriggerShutter();
            
            AudioManager.Instance.PlayAndDestroySFX(AudioClipEnum.BUTTON_CAMERA_PRESS); 
            
            // Wait time
            while (time < ui.shutterAnimationDuration)
            {
                // Paused frames add nothing, so the shutter wait lasts shutterAnimationDuration of
                // unpaused time.
                time += GetFSMDeltaTime();
                yield return null;
            }

            // Read after the shutter wait, once per shot, and it picks either the win path or the
            // miss path below.
            bool hasWin = GameManager.GetInstance().GetStatus() == GameManager.GameStatus.Won;

			// Waits frame by frame until OnRenderComplete clears the flag, so feedback only
			// appears once the photo is ready.
			while (isRendering)
			{
				yield return null;
			}

			// Show FB
			ui.ShowFeedback(hasWin);

			// Wait time
			if (hasWin)
			{
				// Win path: keeps the feedback up for FeedbackTime of unpaused time, then swaps it
				// for the target's info card.
				time = 0;
				while (time < ui.FeedbackTime)
				{
					time += GetFSMDeltaTime();
					yield return null;
				}

				// Hide FB
				ui.HideFeedback();

				// Show info card
				ui.UnwrapTargetCard();
				AudioManager.Instance.PlayAndDestroySFX(AudioClipEnum.WIN_FANFARE);
			}

            
            if (!hasWin)
            {
	            time = 0;

	            // The miss wait is the longer of the two times. Example: FeedbackTime 2 and
	            // cooldown 5 means the feedback hides at 2 and the button returns at 5. With a
	            // cooldown of 1 the wait is 2.
	            float timeToWait = ui.FeedbackTime > levelParameters.cameraCooldownTime ? ui.FeedbackTime : levelParameters.cameraCooldownTime;
	            bool uiHidden = false;
				while (time < timeToWait)
				{
					time += GetFSMDeltaTime();
					// Hide FB
					if (time >= ui.FeedbackTime && !uiHidden)
					{
						ui.HideFeedback();
						uiHidden = true;
					}
					
					yield return null;
				}

				// Enable button
				ui.SetCameraButtonEnabled(targetReadyToBeCaught);
            }
            else
            {
	            // After a win the card is already up, so the state moves on through the default
	            // transition.
	            TriggerDefaultTransition();
            }

            // Cleared last, so both button guards treat the sequence as running until this point.
            cameraShotCoroutine = null;
        }

		private void OnRenderComplete()
		{
			isRendering = false;
		}

		private void OnFollowFinished()
        {
            // The follow ending reaches here only while the handler is subscribed, and it counts
            // as a loss.
            gameManager.SetStatus(GameManager.GameStatus.Lost);
            TriggerDefaultTransition();
        }

        private void OnBackButtonPressed()
        {
	        // Pauses and asks for confirmation; quitting happens only through
	        // OnQuitPopupConfirmed.
	        GameManager.GetInstance().SetPauseEnabled(true);
	        ui.GetConfirmPopup().Show();
        }

        private void OnQuitPopupConfirmed()
        {
	        GetAnimator().SetTrigger(FSM_Constants.TRIGGER_MAIN_MENU);
        }

        private void OnInfoButtonPressed()
        {
	        gameManager.SetPauseEnabled(true);
	        ui.GetTutorialPopup().Show();
        }

        private void OnTutorialCloseButtonPressed()
        {
	        ui.GetTutorialPopup().Hide();
	        gameManager.SetPauseEnabled(false);
        }

        private void OnCardPanelOpened()
        {
	        gameManager.SetPauseEnabled(true);
        }

        private void OnCardPanelClosed()
        {
	        gameManager.SetPauseEnabled(false);
        }

        private void OnPoseStarted(float waitTime, float poseTime)
        {
			// Spoils only happen while the round is still in play, not after a win or a loss.
			if (gameManager.GetStatus() != GameManager.GameStatus.Game)
			{
				return;
			}

			// The roll runs from 1 to 100 and is compared with the parameter times 100, so the
			// parameter is a fraction. Example: 0.3 spoils when the roll is at most 30.
			int probabilityToGetSpoiled = Mathf.RoundToInt(UnityEngine.Random.Range(1f, 100f));
			CustomLog.Log($"Probability is {levelParameters.spoilProbabilityPercentagePerPose}");
			if (probabilityToGetSpoiled > levelParameters.spoilProbabilityPercentagePerPose * 100)
			{
				CustomLog.Log($"There won't be a spoil this time!");
				return;
			}


			// Time at the end of the pose kept free of spoils. Example: poseTime 10 and a
			// percentage of 0.2 give safeTime 2.
			float safeTime = poseTime * levelParameters.spoilSafeTimePercentage;
			
			//Get total target time ratio
			float totalWeightedTargetTime = 0f;
			// Sums all weights. Example: weights 1, 0.5 and 1 give a total of 2.5.
			foreach (WeightedFish weightedFish in weightedFishes)
			{
				totalWeightedTargetTime += weightedFish.weight;
			}

			//Get wanted value
			float randomValueInRange = UnityEngine.Random.Range(0f, totalWeightedTargetTime);

			// Cumulative walk. Example: a random value of 1.2 passes the first fish (1) and stops
			// at the second (1.5). With no NPC fish the loops never run and nothing spoils.
			totalWeightedTargetTime = 0f;
			//Wanted value will decrease TTO until it reaches 0. That's when the Wanted target is selected.
			foreach (WeightedFish weightedFish in weightedFishes)
			{
				totalWeightedTargetTime += weightedFish.weight;
				if (totalWeightedTargetTime >= randomValueInRange)
				{
					Fish spoilFish = weightedFish.fish;
					float animationSpawnTime = spoilFish.GetView().GetAnimTimeLenght(FSM_Constants.ANIMATION_NAME_SPAWN);
					float animationEscapeTime = spoilFish.GetView().GetAnimTimeLenght(FSM_Constants.ANIMATION_NAME_ESCAPE);

					// Example: poseTime 10, safeTime 2, spawn 1 and escape 1.5 give a minimum of
					// 5.5; a waitTime of 3 gives a maximum of 8.5.
					float minSpoilTime = poseTime - safeTime - animationSpawnTime - animationEscapeTime;
					float maxSpoilTime = minSpoilTime + waitTime;
					CustomLog.Log($"spawnTime = {animationSpawnTime}\tescapeTime = {animationEscapeTime}" +
					          $"\tposeTime = {poseTime}\tsafeTime = {safeTime}" +
					          $"\twaitTime = {waitTime}\tminSpoilTime = {minSpoilTime}\tmaxSpoilTime = {maxSpoilTime}");
					float newAnimationSpeedScale = 1;

					//MinSpoilTime is too short and has to be cut
					if (minSpoilTime < generalSettings.GetNPCSpoilShotMinTime())
					{
						// Entered when the earliest spoil time falls below the general minimum
						// shot time.
						CustomLog.Log($"MinSpoilTime {minSpoilTime} is less than {generalSettings.GetNPCSpoilShotMinTime()}");
						//We check if waitTime can assist for NPC to have the minimum possible scape time.

						float missingTime = generalSettings.GetNPCSpoilShotMinTime() - minSpoilTime;
						// If waitTime covers the gap, only the minimum moves later and the maximum
						// stays. Example: a minimum setting of 6, minSpoilTime 5.5 and wait 3 give
						// a range of 6 to 8.5.
						if (waitTime >= missingTime)
						{
							CustomLog.Log($"minSpolTime is taken from waitTime. So it's increased by {missingTime}");
							minSpoilTime += missingTime;
						}
						//if waitTime can't assist, we should modify the animation speeds.
						else
						{
							//Check if by increasing the speed of animations the NPC scapes on minSpoilTime
							newAnimationSpeedScale = (-generalSettings.GetNPCSpoilShotMinTime() + poseTime - safeTime) /
							                         (animationSpawnTime + animationEscapeTime);
							// The scale is the time left before the safe window, less the minimum
							// shot time, over the combined animation length. Example: pose 10,
							// safe 2, minimum 7 and animations 2.5 give (-7+10-2)/2.5 = 0.4. The
							// maximum is later collapsed to this minimum, so the spoil time
							// becomes fixed.
							minSpoilTime = generalSettings.GetNPCSpoilShotMinTime();
							maxSpoilTime = minSpoilTime + waitTime;
							CustomLog.Log($"new Animation time scale is {newAnimationSpeedScale}");
							
							// A second try adds waitTime to the numerator. Example: with a wait of
							// 1 the scale becomes (-7+10-2+1)/2.5 = 0.8.
							if (newAnimationSpeedScale < generalSettings.GetNPCSpoilMinAnimationTimeScale())
							{
								// In case animation is still too quick to be seen. We just add the missing waitTime to spoil animation
								newAnimationSpeedScale = (-generalSettings.GetNPCSpoilShotMinTime() + poseTime - safeTime + waitTime) /
								                         (animationSpawnTime + animationEscapeTime);
								CustomLog.Log($"new Animation time scale with wait contribute is {newAnimationSpeedScale}");
								// If the scale is still too low, this pose gets no spoil, and the
								// fish's weight is left unchanged.
								if (newAnimationSpeedScale < generalSettings.GetNPCSpoilMinAnimationTimeScale())
								{
									CustomLog.Log($"Spoil animation won't be executed");
									return;
								}
							}
							
							// The animation is has been speeded up to the desired time. waitTime is not used at all. Just modify the spoilTime
							maxSpoilTime = minSpoilTime;

						}
					}


					// Example: a range of 5.5 to 8.5 that picks 7 gives waitForSpoil = 3+10-2-7 =
					// 4.
					float spoilTime = UnityEngine.Random.Range(minSpoilTime, maxSpoilTime);
					float waitForSpoil = waitTime + poseTime - safeTime - spoilTime;
					// The weight is reduced only when a spoil is actually scheduled.
					weightedFish.weight /= generalSettings.GetNPCWeightDivCoefficient();

					Fish.SpoilParameters spoilParameters = spoilFish.GetSpoilParameters();
					spoilParameters.spoilTime = spoilTime;
					spoilParameters.waitTime = waitForSpoil;
					spoilParameters.animationTimeScale = newAnimationSpeedScale;
					
					CustomLog.Log($"SPOIL PARAMETERS : spoilFish = {spoilFish.GetType().ToString()}\twaitForSpoil = {spoilParameters.waitTime}" +
					          $"\tspoilTime = {spoilParameters.spoilTime}\tnewAnimationSpeedScale = {spoilParameters.animationTimeScale}");
					spoilFish.StartToSpoil();

					// At most one fish spoils per pose.
					return;
				}
			}

		}
		
		/// <summary>
		/// Keeps only fish whose behaviour type is NPC, with each weight reset to 1.
		/// </summary>
		private void InitWeightedFish()
        {
            weightedFishes.Clear();
            foreach (Fish fish in gameManager.GetFishesList())
            {
	            if (fish.GetBehaviourType() == Fish.BehaviourType.NPC)
                {
	                WeightedFish weightedFish = new WeightedFish();
                    weightedFish.fish = fish;
                    weightedFishes.Add(weightedFish);
                }
            }
        }

		private void OnTargetReadyToBeCaught(bool value)
		{
			// During a shot only the flag changes; the miss path applies it when it re-enables the
			// button.
			if (cameraShotCoroutine == null) { ui.SetCameraButtonEnabled(value); }
			targetReadyToBeCaught = value;
		}

		protected override float GetFSMDeltaTime()
        {
            // Paused frames count as zero time for every FSM-timed wait in this state.
            if (isPaused) { return 0f; }
            return Time.deltaTime;
        }

        private void SetPause(bool value)
        {
            isPaused = value;
        }
		
		/// <summary>
		/// Pairs an NPC fish with its current pick weight for spoil selection.
		/// </summary>
		private class WeightedFish
		{
			public Fish fish;
			public float weight = 1f;
		}

	}
}

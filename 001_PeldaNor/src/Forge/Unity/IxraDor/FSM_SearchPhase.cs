/*
 * Runs the search phase, in which the player looks for floating target fish. Each update redraws
 * radar points for the targets and checks which floating target the player collides with. Keeping
 * a target in view runs an engage coroutine that fills the UI circle over engagementTime, then
 * marks that fish engaged and transitions. Losing it runs a disengage coroutine that drains the
 * shared progress back to zero. Both coroutines run on the game manager, are stopped on exit, and
 * time themselves with the FSM delta time, which is zero while paused.
 */
using System.Collections;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_SearchPhase : FSM_Base
    {
        private Player   player;
        private Fish     collidingFish;
        private Coroutine engageCoroutine;
        private Coroutine disengageCoroutine;
        private GameUI   ui;
        /// <summary>
        /// Shared engagement progress in seconds: engage raises it and disengage lowers it, so
        /// aiming at a fish again resumes from the partial fill.
        /// </summary>
        private float    time;
        private LevelsTable.LevelParameters  levelParameters;
		private bool     isPaused;

        protected override bool IsImplemented { get => true; }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            GameManager gameManager = GameManager.GetInstance();
            levelParameters         = gameManager.GetLevelParameters();
			player                  = gameManager.GetPlayer();
            gameManager.StartFind();
            ui                      = gameManager.GetUI();
            ui.onBackButtonPressed  += OnBackButtonPressed;
            ui.onInfoButtonPressed  += OnInfoButtonPressed;
            ui.onQuitPopupConfirmed += OnQuitPopupConfirmed;
            ui.onCardPanelOpened    += OnCardPanelOpened;
            ui.onCardPanelClosed    += OnCardPanelClosed;
            // Set tutorial
            ui.GetTutorialPopup().onCloseButtonPressed += OnTutorialCloseButtonPressed;
            // Init radar
            collidingFish = null;
            // Sets up the radar from the player's sphere radius, field of view and the level's
            // radar and sonar settings before showing it.
            ui.SetScaleFactor(player.GetSphereRay());
            ui.SetRadarTargets(levelParameters.fishTargetNumber);
            ui.SetRadarFov(player.GetFov(), player.GetAspectRatio());
            ui.SetRadarEnabled(true);
            ui.SetSight(false);
            ui.SetRadarType(levelParameters.radarType);
            ui.SetSonarParameters(levelParameters.sonarSpeed, levelParameters.sonarPointVisibilityPercentage);
            ui.RadarUI.Show();

            gameManager.onPauseChanged += SetPaused;
            
            time                    = 0;
            isPaused                = false;
        }
        
        private void UpdateUI()
        {
            var fishesList = GameManager.GetInstance().GetFishesList();
            // The index in the fish list serves as the radar point index, so radar slots follow
            // list positions.
            for (var i = 0; i < fishesList.Count; i++)
            {
                Fish fish = fishesList[i];
                if (fish.GetBehaviourType() == Fish.BehaviourType.Target)
                {
                    ui.SetRadarPointActive(i, fish.IsFloating());
                    if (fish.IsFloating())
                    {
                        // Keeps only the player's yaw and negates it, so fish positions are
                        // rotated into the player's heading and the radar stays flat.
                        Vector3 angles = player.transform.eulerAngles;
                        angles.x    = 0;
                        angles.z    = 0;
                        angles.y    = -angles.y;
                        
                        Quaternion rotation = Quaternion.identity;
                        rotation.eulerAngles = angles;

                        var direction = rotation * fish.transform.position;
                        
                        ui.SetRadarPoint(direction, i);
                    }
                }
            }
        }
        
        private void UpdateCollision()
        {
	        // The first floating fish in the list wins; if it is already the current one, nothing
	        // changes.
	        foreach (var fish in player.GetCollidingTargetList())
	        {
		        if (fish.IsFloating())
		        {
			        if (collidingFish == fish)
			        {
				        return;
			        }
			        
			        collidingFish = fish;
			        OnFishCollisionEnter(collidingFish);
			        return;
		        }
	        }

	        // With no floating fish in view, exit runs once and the current fish is cleared.
	        if (null != collidingFish)
	        {
		        OnFishCollisionExit(collidingFish);
		        collidingFish = null;
	        }
        }

        private void OnFishCollisionEnter(Fish fish)
        {
	        GameManager gameManager = GameManager.GetInstance();
	        
	        // Stops any drain so it no longer lowers the shared progress while engagement resumes.
	        if (disengageCoroutine != null)
	        {
		        gameManager.StopCoroutine(disengageCoroutine);
		        disengageCoroutine = null;
	        }
            // An engage already running keeps going instead of restarting.
            if (engageCoroutine == null)
            {
	            engageCoroutine = GameManager.GetInstance().StartCoroutine(Engage_Coroutine(levelParameters.engagementTime));
            }
        }

        private void OnFishCollisionExit(Fish fish)
        {
	        GameManager gameManager = GameManager.GetInstance();
	        
            if (engageCoroutine != null)
            {
	            gameManager.StopCoroutine(engageCoroutine);
	            engageCoroutine = null;
            }

            if (disengageCoroutine == null)
            {
	            disengageCoroutine = gameManager.StartCoroutine(Disengage_Coroutine(levelParameters.engagementTime, levelParameters.engagementUnloadSpeed));
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);
            UpdateUI();
            UpdateCollision();
        }


	    private IEnumerator Engage_Coroutine(float engagingTime)
	    {
		    while (time < engagingTime)
		    {
			    time += GetFSMDeltaTime();
			    // Example: with an engagementTime of 2, the fill rises from 0 to 1 over 2 seconds
			    // of unpaused time.
			    ui.FillCircle(time / engagingTime);
			    yield return null;
		    }

		    // Wait until timeScale is not 0
		    while (GetFSMDeltaTime() == 0f)
		    {
			    // Holds here while paused, so the engagement is not committed during a pause.
			    yield return null;
		    }
		    
		    // Uses whichever fish is colliding when the fill completes.
		    GameManager.GetInstance().SetFishedEngaged(collidingFish);
		    TriggerDefaultTransition();
		    engageCoroutine = null;
	    }

        private IEnumerator Disengage_Coroutine(float engagingTime, float disengagingSpeed)
        {
            // Example: time 1 and engagingTime 2 give 0.5; a speed of 0.25 gives totalTime 2, and
            // each frame removes delta/2, so draining from 1 to 0 takes 2 seconds.
            float currentEngagementTime = (time / engagingTime);
            float totalTime = currentEngagementTime / disengagingSpeed;
            while (time > 0)
            {
                time -= GetFSMDeltaTime() / totalTime;
                ui.FillCircle(time / engagingTime);
                yield return null;
            }

            disengageCoroutine = null;
            // The loop can overshoot below zero, so progress is reset to exactly 0.
            time = 0;
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Clears the fill circle so no partial progress shows once the state is left.
            ui.FillCircle(0);

            ui.onBackButtonPressed  -= OnBackButtonPressed;
            ui.onQuitPopupConfirmed -= OnQuitPopupConfirmed;
            ui.onInfoButtonPressed  -= OnInfoButtonPressed;
            ui.GetTutorialPopup().onCloseButtonPressed -= OnTutorialCloseButtonPressed;
            ui.onCardPanelOpened    -= OnCardPanelOpened;
            ui.onCardPanelClosed    -= OnCardPanelClosed;
            ui.SetRadarEnabled(false);
            GameManager gameManager                 = GameManager.GetInstance();
            gameManager.onPauseChanged              -= SetPaused;
            // Stops both coroutines, since they run on the game manager and would outlive the
            // state.
            if (engageCoroutine != null) { gameManager.StopCoroutine(engageCoroutine); engageCoroutine = null; }
            if (disengageCoroutine != null) { gameManager.StopCoroutine(disengageCoroutine); disengageCoroutine = null; }
            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        private void OnBackButtonPressed()
        {
	        // Pauses and asks for confirmation; quitting only happens through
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
	        GameManager.GetInstance().SetPauseEnabled(true);
	        ui.GetTutorialPopup().Show();
        }

        private void OnTutorialCloseButtonPressed()
        {
	        ui.GetTutorialPopup().Hide();
	        GameManager.GetInstance().SetPauseEnabled(false);
        }

        private void OnCardPanelOpened()
        {
	        GameManager.GetInstance().SetPauseEnabled(true);
        }

        private void OnCardPanelClosed()
        {
	        GameManager.GetInstance().SetPauseEnabled(false);
        }

        protected override float GetFSMDeltaTime()
        {
            // Paused frames count as zero, which freezes both the fill and the drain.
            if (isPaused) { return 0f; }
            return Time.deltaTime;
        }

		private void SetPaused(bool value)
		{
			isPaused = value;
		}
	}
}

/*
 * Runs the level intro. A player who has not seen the tutorial gets the tutorial popup first;
 * closing it marks the tutorial as seen, saves, and shows the objective popup for the level's
 * target fish. Other players go straight to the objective. Closing the card panel fires the
 * default transition.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Forge.Unity.IxraDor
{
	public class FSM_GameIntro : FSM_Base
	{
		protected override bool IsImplemented => true;

		private GameUI    ui;

		private ApplicationController AppController => ApplicationController.GetInstance();

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);

			GameManager gameManager = GameManager.GetInstance();
            ui = gameManager.GetUI();
			ui.onCardPanelClosed += OnAnimalCardClicked;
			if (!AppController.GetGameTutorialSeen())
			{
				var tutorialPopup = ui.GetTutorialPopup();
				tutorialPopup.onCloseButtonPressed += OnTutorialButtonClicled;
				tutorialPopup.Show();
			}
			else
			{
				ShowObjective();
			}
		}

		private void ShowObjective()
		{
			var fish = ApplicationController.GetInstance().GetFishesTable().GetFishData(GameManager.GetInstance().GetLevelParameters().targetType);
			
			ui.CurrAnimalPopup.Set(fish);
			ui.CurrAnimalPopup.Show();
			AudioManager.Instance.PlayAndDestroySFX(AudioClipEnum.NEW_TARGET);
			ui.ShowFishBoard();
		}

		private void OnTutorialButtonClicled()
		{
			// The guard means the seen flag is written and saved only once.
			if (!AppController.GetGameTutorialSeen())
			{
				AppController.SetGameTutorialSeen(true);
				AppController.Save();
			}
			ui.GetTutorialPopup().Hide();
			ShowObjective();
		}

		private void OnAnimalCardClicked()
		{
			TriggerDefaultTransition();
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			ui.onCardPanelClosed -= OnAnimalCardClicked;
			// Removing a handler that was never added has no effect in C#, so this also works when
			// the tutorial was skipped.
			ui.GetTutorialPopup().onCloseButtonPressed -= OnTutorialButtonClicled;
			base.OnStateExit(animator, stateInfo, layerIndex);
		}

	}
}

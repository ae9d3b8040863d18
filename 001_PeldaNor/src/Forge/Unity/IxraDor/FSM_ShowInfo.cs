/*
 * Shows an info panel with localized text for infoLocKey. It leaves through the default transition
 * when the panel is pressed or, if autoHideEnabled, once autoHideTime seconds have run out.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
	public class FSM_ShowInfo : FSM_Base 
	{
		[SerializeField]
		private string     infoLocKey;
		
		[SerializeField]
		private bool       autoHideEnabled = true;
		
		[SerializeField]
		private float      autoHideTime = 4f;
		
		private float		autoHideTimer;
		private GameUI      ui;
		
		protected override bool IsImplemented { get => true; }

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateEnter(animator, stateInfo, layerIndex);
			GameManager gameManager = GameManager.GetInstance();
            ui = gameManager.GetUI();
			ui.onInfoPanelPressed   += OnInfoPanelPressed;
            ui.SetInfoText(Service.Instance.GetText(infoLocKey));
            ui.GetInfoPanel().Show();

            if (autoHideEnabled)
            {
	            // The countdown restarts from autoHideTime on every entry.
	            autoHideTimer = autoHideTime;
            }
		}

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateUpdate(animator, stateInfo, layerIndex);
			if (autoHideEnabled)
			{
				// Counts down with Time.deltaTime rather than FSM time.
				autoHideTimer -= Time.deltaTime;
				if (autoHideTimer <= 0)
				{
					CloseInfoAndProceed();
				}
			}
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			ui.onInfoPanelPressed -= OnInfoPanelPressed;
			base.OnStateExit(animator, stateInfo, layerIndex);
		}

		void OnInfoPanelPressed()
		{
			CloseInfoAndProceed();
		}

		private void CloseInfoAndProceed()
		{
			ui.GetInfoPanel().Hide();
			TriggerDefaultTransition();
		}
	}
}

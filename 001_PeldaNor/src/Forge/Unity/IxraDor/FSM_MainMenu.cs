/*
 * Animator state for the main menu. On entry it shows unlocked dioramas, takes the root UI as a
 * MainMenuUI and subscribes to its button and popup events. It then either moves straight on
 * toward the game or shows the main page. Each button handler picks the next state by setting an
 * Animator trigger or firing the default transition. OnStateExit disables the video button and
 * unsubscribes the play and popup handlers.
 */
using UnityEngine;
using MKExternal;


namespace Forge.Unity.IxraDor
{
    public class FSM_MainMenu : FSM_Base
    {
        [SerializeField]
        private LayerMask raycastLayerMask = (LayerMask)0;

        private MainMenuUI ui;

        protected override bool IsImplemented { get { return true; } }

        private float raycastCooldownTimer = 0f;
        private const float RAYCAST_COOLDOWN = 0.15f;


        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            var app = ApplicationController.GetInstance();

            DioramaManager.Instance.ShowAllUnlocked();

            // Expects the root UI to be a MainMenuUI; FSM_MenuLoader waits for exactly that before
            // its scene counts as loaded.
            ui = app.GetRootUI() as MainMenuUI;

            ui.onPlay3dPressed += OnPlay3dPressed;
            ui.onPlayArPressed += OnPlayArPressed;
            ui.onPlayVideoPressed += OnPlayVideoPressed;
            ui.onExitButtonConfirmed += OnExitButtonConfirmed;
            ui.onPopupShown += OnPopupShown;

            // When the controller asks to jump to the game, the menu page is not shown. If
            // IsEduContentAlreadySeen is false, the current endless-fish target becomes
            // CurrentEduContentHero and the edu content trigger is set. Otherwise it takes the
            // same path as the AR button.
            if (ApplicationController.GetInstance().ShallJumpToGame())
            {
                DioramaManager.Instance.ShowAllUnlocked();

                if (!DioramaManager.Instance.IsEduContentAlreadySeen())
                {
                    OnCreatureSelected(app.GetCurrentEndlessFishTarget());
                }
                else
                {
                    OnPlayArPressed();
                }
            }
            else
            {
                ui.SetCurrentSection(MainMenuUI.SectionType.Main_Page);
                // The video button is enabled only when every creature is unlocked.
                ui.SetVideoButtonEnabled(app.AreAllCreaturesUnlocked());
                // The camera permission result sets the AR button state: the first callback
                // enables it and the second disables it.
                MKExternalInterface.Instance.RequestPermission.Invoke(
                    RequestPermissionType.Camera, ui.EnablePlayArButton, ui.DisablePlayArButton);
                ui.Show();
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            ui.SetVideoButtonEnabled(false);

            ui.onPlay3dPressed -= OnPlay3dPressed;
            ui.onPlayArPressed -= OnPlayArPressed;
            ui.onPlayVideoPressed -= OnPlayVideoPressed;
            ui.onPopupShown -= OnPopupShown;

            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        private void OnPlay3dPressed()
        {
            ApplicationController.GetInstance().SetGameRenderingMode(GameManager.GameRenderingMode.Normal);
            GetAnimator().SetTrigger(FSM_Constants.TRIGGER_GAME);
        }

        private void OnPlayArPressed()
        {
            // Vuforia is initialized on demand, only while its state is NOT_INITIALIZED, before
            // the default transition fires.
            if (Vuforia.VuforiaRuntime.Instance.InitializationState == Vuforia.VuforiaRuntime.InitState.NOT_INITIALIZED)
            {
                Vuforia.VuforiaRuntime.Instance.InitVuforia();
            }
            TriggerDefaultTransition();
        }

        private void OnPlayVideoPressed()
        {
            GetAnimator().SetTrigger(FSM_Constants.TRIGGER_VIDEO);
        }

        private void OnCreatureSelected(FishesTable.FishType selectedType)
        {
            DioramaManager.Instance.CurrentEduContentHero = selectedType;
            TriggerEduContent();
        }

        private void TriggerEduContent()
        {
            GetAnimator().SetTrigger(FSM_Constants.TRIGGER_EDU_CONTENT);
        }

        private void OnExitButtonConfirmed()
        {
            GetAnimator().SetTrigger(FSM_Constants.TRIGGER_EXIT);
        }

        /// <summary>
        /// While a popup is shown (value true) all fishes are made non-interactable; they become
        /// interactable again when it closes (value false).
        /// </summary>
        private void OnPopupShown(bool value)
        {
            DioramaManager.Instance.SetAllFishesInteractable(!value);
        }
    }
}

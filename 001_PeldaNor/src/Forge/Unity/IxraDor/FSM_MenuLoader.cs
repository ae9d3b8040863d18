/*
 * Scene-loading state for the menu scene. It waits until DioramaManager exists and the root UI is
 * a MainMenuUI. It then passes the fishes table to the diorama, starts background music and
 * ambient water, and hides the loading screen. A later loading-screen callback calls
 * TriggerTransition, which picks the next state.
 */
using UnityEngine;


namespace Forge.Unity.IxraDor
{
    public class FSM_MenuLoader : FSM_SceneLoader
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, animatorStateInfo, layerIndex);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        protected override bool IsSceneLoaded()
        {
            // Both checks matter because FSM_MainMenu uses DioramaManager.Instance and casts the
            // root UI to MainMenuUI as soon as it is entered.
            return DioramaManager.Instance != null &&
                ApplicationController.GetInstance().GetRootUI() as MainMenuUI != null;
        }

        protected override void OnSceneLoaded()
        {
            var app = ApplicationController.GetInstance();
            var dioramaManager = DioramaManager.Instance;
            dioramaManager.Set(app.GetFishesTable());
            dioramaManager.Init();


            AudioManager.Instance.PlayMusic(AudioManager.MusicChannelTypeEnum.Music,
                AudioClipEnum.MUSIC_BACKGROUND, 1f);
            AudioManager.Instance.PlayMusic(AudioManager.MusicChannelTypeEnum.Ambient,
                AudioClipEnum.AMBIENT_WATER, 1f);
            // The base version hides the loading screen; the next completed loading animation that
            // is not a fade-in reaches TriggerTransition.
            base.OnSceneLoaded();
        }

        protected override void TriggerTransition()
        {
            // Order decides priority: a newly unlocked entry wins over the jump-to-game request,
            // and the first-time trigger is set only when neither holds.
            if (ApplicationController.GetInstance().IsAnyNewUnlockedEntry())
            {
                GetAnimator().SetTrigger(FSM_Constants.TRIGGER_UNLOCKED_CREATURE);
            }
            else if (ApplicationController.GetInstance().ShallJumpToGame())
            {
                base.TriggerTransition();
            }
            else
            {
                GetAnimator().SetTrigger(FSM_Constants.TRIGGER_FIRST_TIME);
            }
        }
    }
}

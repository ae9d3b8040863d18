using UnityEngine;


namespace Forge.Unity.IxraDor
{
    public class FSM_Exit : FSM_SceneLoader
    {
        private enum FadeMask : byte { MusicFaded = 1 << 0, UIFaded = 1 << 1 }
        private enum FadeType { FadeIn, FadeOut }


        [SerializeField]
        private float fadeTime = 1.0f;
        private FadeMask fadeMask;

        private FirstLoadingScreenFade screenFade;
        private ApplicationController applicationController;

        protected override bool hasRootUI { get { return false; } }


        public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            fadeMask = 0;
            applicationController = ApplicationController.GetInstance();

            base.OnStateEnter(animator, animatorStateInfo, layerIndex);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            screenFade.onPanelFaded -= OnPanelFaded;

            base.OnStateExit(animator, stateInfo, layerIndex);
        }



        protected override void OnSceneLoaded()
        {
            screenFade = FindObjectOfType<FirstLoadingScreenFade>();
            screenFade.onPanelFaded += OnPanelFaded;
            screenFade.StartFade(1.0f, FirstLoadingScreenFade.FadeType.Fade_Out);

            ApplicationController.GetInstance().StartCoroutine(
                FadeMusic_Coroutine(FadeType.FadeOut, fadeTime));
        }

        protected override void TriggerTransition()
        {

        }

        private System.Collections.IEnumerator FadeMusic_Coroutine(FadeType fadeType, float fadeTime)
        {
            var startFade = fadeType == FSM_Exit.FadeType.FadeIn ? 0.0f : 1.0f;
            var endFade = fadeType == FSM_Exit.FadeType.FadeIn ? 1.0f : 0.0f;
            var time = 0.0f;

            while (time < fadeTime)
            {
                var normaizedTime = fadeType == FSM_Exit.FadeType.FadeIn ?
                    applicationController.GetGeneralSettings().GetEaseInCurrentValue(time / fadeTime) :
                    applicationController.GetGeneralSettings().GetEaseOutCurrentValue(time / fadeTime);

                var newFade = Mathf.Lerp(startFade, endFade, normaizedTime);

                AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Music, newFade);
                AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Ambient, newFade);

                time += Time.deltaTime;

                yield return null;
            }

            AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Music, endFade);
            AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Ambient, endFade);

            fadeMask |= FadeMask.MusicFaded;

#if UNITY_EDITOR
            if (!UnityEditor.EditorApplication.isPlaying)
                yield break;
#endif

            while (fadeMask != (FadeMask.MusicFaded | FadeMask.UIFaded))
            {
                yield return null;
            }

            ApplicationController.GetInstance().Quit();
            yield break;
        }

        private void OnPanelFaded()
        {
            fadeMask |= FadeMask.UIFaded;
        }
    }
}

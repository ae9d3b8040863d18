/*
 * Animator state that fades music and ambient volume out, opens an external video through
 * MKExternalInterface, and, once the player reports completion, fades the audio back in and fires
 * the default transition. All coroutines run on the ApplicationController instance that
 * OnStateEnter caches and that the callbacks reuse. On exit the state marks the video as seen,
 * saves, and clears the root UI.
 */
using MKExternal;
using System.Collections.Generic;
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_MKAVideo : FSM_Base
    {
        private enum FadeType { FadeIn, FadeOut }


        [SerializeField]
        private float fadeMusicTime = 1.0f;
        /// <summary>
        /// Set in OnStateEnter; OnVideoFinished, both fades and OnStateExit use it, so they depend
        /// on OnStateEnter having run first.
        /// </summary>
        private ApplicationController applicationController;

        protected override bool IsImplemented { get { return true; } }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            applicationController = ApplicationController.GetInstance();
            applicationController.StartCoroutine(LoadVideo_Coroutine());
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            applicationController.SetVideoSeen(true);
            applicationController.Save();
            applicationController.ClearRootUI();

            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        private void OnVideoFinished()
        {
            applicationController.StartCoroutine(LoadMenu_Coroutine());
        }

        private System.Collections.IEnumerator LoadVideo_Coroutine()
        {
            // The video is requested only after the fade-out finishes, because yielding a nested
            // IEnumerator runs it to completion before this coroutine resumes.
            yield return FadeMusic_Coroutine(FadeType.FadeOut, fadeMusicTime);

            var param = new ExternalVideoItem("mka_ixrador",
                applicationController.GetVideoUrl(),
                true,
                false,
                false);

            var externalVideoItems = new List<ExternalVideoItem>();
            externalVideoItems.Add(param);

            // OnVideoFinished is passed as the completion callback; it starts the fade-in, which
            // then fires the default transition.
            MKExternalInterface.Instance.OpenVideoService.Invoke(
                externalVideoItems, false, OnVideoFinished);
            AnalyticsWrapper.TrackVideoPlay();
        }

        private System.Collections.IEnumerator LoadMenu_Coroutine()
        {
            yield return FadeMusic_Coroutine(FadeType.FadeIn, fadeMusicTime);

            TriggerDefaultTransition();
        }

        /// <summary>
        /// Eases volume between 1 and 0: time/fadeTime rises from 0 toward 1 and goes through the
        /// settings' ease-in or ease-out curve before Lerp. With fadeTime 1 and 0.25 s frames, the
        /// curve is sampled at 0, 0.25, 0.5 and 0.75. The loop stops short of 1, so the lines after
        /// it set endFade exactly; with fadeTime 0 the loop is skipped and only those lines run.
        /// </summary>
        private System.Collections.IEnumerator FadeMusic_Coroutine(FadeType fadeType, float fadeTime)
        {
            var startFade = fadeType == FadeType.FadeIn ? 0.0f : 1.0f;
            var endFade = fadeType == FadeType.FadeIn ? 1.0f : 0.0f;
            var time = 0.0f;

            while (time < fadeTime)
            {
                var normaizedTime = fadeType == FadeType.FadeIn ?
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
        }
    }
}

/*
 * Animator state that shows the VideoUI root and waits for its finished event. It then raises
 * music and ambient volume from 0 to 1 over fadeMusicTime and fires the default transition. On
 * exit it records that the video was seen, saves, and unsubscribes from the UI.
 */
using UnityEngine;


namespace Forge.Unity.IxraDor
{
    public class FSM_Video : FSM_Base
    {
        [SerializeField]
        private float fadeMusicTime = 1.0f;
        private ApplicationController applicationController;
        private VideoUI view;

        protected override bool IsImplemented { get { return true; } }


        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            applicationController = ApplicationController.GetInstance();

            // Expects the root UI to be a VideoUI; Show and the subscription below need it.
            view = applicationController.GetRootUI() as VideoUI;

            view.Show();
            view.onVideoFinished += OnVideoFinished;
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            applicationController.SetVideoSeen(true);
            applicationController.Save();

            view.onVideoFinished -= OnVideoFinished;

            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        private void OnVideoFinished()
        {
            ApplicationController.GetInstance().StartCoroutine(FadeMusic_Coroutine(fadeMusicTime));
        }

        /// <summary>
        /// A linear ramp with no easing curve: with fadeTime 1, a frame at time 0.4 sets volume
        /// 0.4. The loop can stop short of 1, so both channels are set to 1 afterwards. The
        /// transition fires only after the ramp ends.
        /// </summary>
        private System.Collections.IEnumerator FadeMusic_Coroutine(float fadeTime)
        {
            var time = 0.0f;

            while (time < fadeTime)
            {
                var newFade = time / fadeTime;

                AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Music, newFade);
                AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Ambient, newFade);

                time += Time.deltaTime;

                yield return null;
            }

            AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Music, 1f);
            AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Ambient, 1f);


            TriggerDefaultTransition();
        }
    }
}

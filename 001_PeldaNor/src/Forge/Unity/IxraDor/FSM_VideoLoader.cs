/*
 * Scene loader for the video scene that adds a music fade to the loading-screen callbacks. On a
 * FadeOut completion it ramps music and ambient linearly from 1 to 0 over musicFadeTime, then
 * calls the base handler as if FadeIn had completed, which starts LoadScene. Other fade types go
 * to the base handler unchanged. After the load it configures the main camera's MoveCamera from
 * the controller's settings.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor
{
    public class FSM_VideoLoader : FSM_SceneLoader
    {
        [SerializeField]
        private float musicFadeTime = 1.0f;

        protected override void OnLoadingAnimationCompleted(LoadingScreenUI.FadeType fadeType)
        {
            // Because this path ends by passing FadeIn to the base, a FadeOut completion in this
            // state does not reach TriggerTransition.
            if (fadeType == LoadingScreenUI.FadeType.FadeOut)
            {
                ApplicationController.GetInstance().StartCoroutine(FadeMusic_Coroutine(musicFadeTime));
            }
            else
            {
                base.OnLoadingAnimationCompleted(fadeType);
            }
        }

        protected override void OnSceneLoaded()
        {
            var app = ApplicationController.GetInstance();
            // Needs Camera.main with a MoveCamera component in the loaded scene; it is configured
            // before the base version hides the loading screen.
            var moveCamera = Camera.main.GetComponent<MoveCamera>();
            moveCamera.SetMovementType(app.GetCameraMovementType());
            moveCamera.SetMaxXRotation(app.GetGeneralSettings().GetCameraMaxXRotation());

            base.OnSceneLoaded();
        }

        private System.Collections.IEnumerator FadeMusic_Coroutine(float fadeTime)
        {
            var time = 0.0f;

            while (time < fadeTime)
            {
                // Volume is 1 - time/fadeTime: with musicFadeTime 1 and time 0.25 it is 0.75. The
                // lines after the loop force 0, since the loop can stop above it.
                var newFade = 1.0f - (time / fadeTime);

                AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Music, newFade);
                AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Ambient, newFade);

                time += Time.deltaTime;

                yield return null;
            }

            AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Music, 0f);
            AudioManager.Instance.SetMusicChannelVolume(AudioManager.MusicChannelTypeEnum.Ambient, 0f);

            base.OnLoadingAnimationCompleted(LoadingScreenUI.FadeType.FadeIn);
        }
    }
}

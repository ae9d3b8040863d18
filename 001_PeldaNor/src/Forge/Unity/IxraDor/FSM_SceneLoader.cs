/*
 * Base Animator state that shows a loading screen, loads a scene once the screen has faded in, and
 * fires a transition after a later screen animation. Control runs as follows: OnStateEnter shows
 * the screen, and its FadeIn completion starts LoadScene on the ApplicationController. LoadScene
 * waits for the async load, an optional root UI, IsSceneLoaded and a minimum show time, then calls
 * OnSceneLoaded, which hides the screen. Subclasses hook into these steps by overriding
 * IsSceneLoaded, OnSceneLoaded, TriggerTransition, OnLoadingAnimationCompleted and hasRootUI.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Forge.Unity.IxraDor
{
    public class FSM_SceneLoader : FSM_Base
    {
        [SerializeField]
        protected SceneField sceneToLoad = default(SceneField);

        [SerializeField]
        private LoadingScreenUI.LoadingScreenType loadingType = default(LoadingScreenUI.LoadingScreenType);

        [SerializeField]
        private float screenLoadingMinShowTime = 2.0f;

        private LoadingScreenUI loadingUI;

        protected override bool IsImplemented { get { return true; } }

        /// <summary>
        /// When true, LoadScene also waits, after the async load, for the controller's root UI to
        /// be non-null.
        /// </summary>
        protected virtual bool hasRootUI { get { return true; } }


        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            var app = ApplicationController.GetInstance();

            loadingUI = app.GetLoadingScreen();
            // OnStateExit removes this handler, so each entry into the state subscribes once.
            loadingUI.onAnimationCompleted += OnLoadingAnimationCompleted;
            loadingUI.SetLoadingScreenType(loadingType);
            loadingUI.Show();
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            loadingUI.onAnimationCompleted -= OnLoadingAnimationCompleted;

            base.OnStateExit(animator, stateInfo, layerIndex);
        }

        protected virtual void OnLoadingAnimationCompleted(LoadingScreenUI.FadeType fadeType)
        {
            // Only a FadeIn completion starts loading; any other fade type moves the state machine
            // on through TriggerTransition.
            if (fadeType == LoadingScreenUI.FadeType.FadeIn)
            {
                ApplicationController.GetInstance().StartCoroutine(LoadScene(sceneToLoad.SceneName));
            }
            else
            {
                TriggerTransition();
            }
        }



        private System.Collections.IEnumerator LoadScene(string sceneName)
        {
            // time counts every frame spent in all the waits below, so the minimum show time
            // includes loading time. With screenLoadingMinShowTime 2 and a 0.5 s load, the last
            // loop waits about 1.5 s more; a 3 s load adds no extra wait.
            var time = 0.0f;
            var loadingTask = SceneManager.LoadSceneAsync(sceneName);

            while (!loadingTask.isDone)
            {
                // AsyncOperation.progress feeds the bar while loading; the bar is set to 1
                // explicitly once every wait has passed.
                loadingUI.UpdateBarValue(loadingTask.progress);
                time += Time.deltaTime;
                yield return null;
            }

            if (hasRootUI)
            {
                while (ApplicationController.GetInstance().GetRootUI() == null)
                {
                    time += Time.deltaTime;
                    yield return null;
                }
            }

            while (!IsSceneLoaded())
            {
                time += Time.deltaTime;
                yield return null;
            }

            loadingUI.UpdateBarValue(1f);


            while (time < screenLoadingMinShowTime)
            {
                time += Time.deltaTime;
                yield return null;
            }

            OnSceneLoaded();
        }

        protected virtual bool IsSceneLoaded()
        {
            return true;
        }

        /// <summary>
        /// FSM_MenuLoader and FSM_VideoLoader call this base version from their overrides to hide
        /// the loading screen.
        /// </summary>
        protected virtual void OnSceneLoaded()
        {
            loadingUI.Hide();
        }

        protected virtual void TriggerTransition()
        {
            TriggerDefaultTransition();
        }
    }
}

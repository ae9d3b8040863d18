/*
 * A Flux store that tracks the active content and app service, keeps a back-stack of visited
 * content, and blocks navigation while a scene transition is running. OnDispatch is the only entry
 * point. Each accepted navigation action sets IsTransitioning and emits a change. Any later
 * navigation action is dropped until MKFinishedOpeningScene clears the flag. Opening content
 * pushes the current content onto Breadcrumb, and going back pops it, or opens the content hub
 * when the stack is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FluxUnity;
using UnityEngine.SceneManagement;

namespace PeldaNor
{
    public class AppNavigationStore : FluxBaseStore<AppNavigationStore>
    {
        public override int FluxStoreID { get { return 1; } }
        public override IFluxDispatcher Dispatcher { get { return FluxDispatcher<MKDispatcher>.Instance; } }

        #region STORE VAR
        /// <summary>
        /// Set by opening content, opening the hub and going back. MKOpenContentScene and
        /// MK_OPEN_APP_SERVICE leave it unchanged.
        /// </summary>
        public ContentInfo ActiveContent { get; private set; }
        /// <summary>
        /// Only MK_OPEN_CONTENT updates this. Going back or opening the hub leaves it as it was.
        /// </summary>
        public ContentInfo PreviousContent { get; private set; }
        public AppServiceInfo ActiveService { get; private set; }

        /// <summary>
        /// Null until the first MK_OPEN_CONTENT creates it, so readers must handle null.
        /// </summary>
        public Stack<ContentInfo> Breadcrumb { get; private set; }
        #endregion

        #region HW events
        /// <summary>
        /// Null when there is no active content.
        /// </summary>
        public object TransitionPayload
        {
            get { return ActiveContent?.Payload; }
        }
        #endregion

        public bool IsTransitioning { get; private set; }

        #region dispatch
        public override void OnDispatch(IFluxAction action)
        {
            // The finish action is checked before the transition guard, so it can always clear the
            // flag.
            if (action is MKFinishedOpeningScene)
            {
                Debug.LogError("Transition ended");
                IsTransitioning = false;
            }
            else
            {
                // Navigation requests during a transition are discarded, not queued.
                if (IsTransitioning)
                    return;

                if (action is MK_OPEN_CONTENT)
                {
                    ContentInfo info = ((MK_OPEN_CONTENT)action).Content;
                    // A null content is rejected before IsTransitioning is set, so a bad request
                    // cannot lock navigation.
                    if (info == null)
                    {
                        Debug.LogError("Missing content");
                        return;
                    }
                    IsTransitioning = true;
                    if (Breadcrumb == null)
                        Breadcrumb = new Stack<ContentInfo>();
                    // A null ActiveContent is not pushed.
                    if (ActiveContent != null)
                        Breadcrumb.Push(ActiveContent);
                    PreviousContent = ActiveContent;
                    ActiveContent = info;
                    // Opening content closes any active service.
                    ActiveService = null;
                    EmitChanges((MK_OPEN_CONTENT)action);
                }
                else if (action is MKOpenContentScene)
                {
                    // Only the scene opens here. ActiveContent, PreviousContent and Breadcrumb are
                    // not touched.
                    IsTransitioning = true;
                    ActiveService = null;
                    EmitChanges((MKOpenContentScene)action);
                }
                else if (action is MKOpenHub)
                {
                    IsTransitioning = true;
                    // The hub replaces ActiveContent without pushing the old content, and
                    // Breadcrumb keeps its entries.
                    ActiveContent = UnitySingleton<ContentManager>.Instance.ContentHubContentInfo;
                    ActiveService = null;
                    EmitChanges(new MK_HUB_OPEN_EVT());
                }
                else if (action is MK_OPEN_APP_SERVICE)
                {
                    IsTransitioning = true;
                    // The service opens over the current content, and ActiveContent stays as it
                    // is.
                    ActiveService = ((MK_OPEN_APP_SERVICE)action).Service;
                    EmitChanges((MK_OPEN_APP_SERVICE)action);
                }
                else if (action is MKOpenPreviousContent)
                {
                    IsTransitioning = true;
                    // Example: open A, then B, and Breadcrumb holds [A]. Going back pops A and
                    // re-emits it as an MK_OPEN_CONTENT with its EntrySceneName. A is not pushed
                    // again, and B is dropped from the history.
                    if (Breadcrumb != null && Breadcrumb.Count > 0)
                    {
                        var payload = new MK_OPEN_CONTENT();
                        // Breadcrumb entries are never null.
                        ActiveContent = Breadcrumb.Pop();
                        payload.Content = ActiveContent;
                        payload.SceneName = ActiveContent.EntrySceneName;
                        EmitChanges(payload);
                    }
                    else
                    {
                        // An empty or missing history falls back to the content hub.
                        ActiveContent = UnitySingleton<ContentManager>.Instance.ContentHubContentInfo;
                        ActiveService = null;
                        var payload = new MK_HUB_OPEN_EVT();
                        EmitChanges(payload);
                    }
                }
            }
        }
        #endregion
    }
}

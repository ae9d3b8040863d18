using FluxUnity;
using UnityEngine.Events;

namespace PeldaNor
{
    /// <summary>
    /// Asks the navigation store to open the hub; AppNavigator loads its entry scene.
    /// </summary>
    public class MKOpenHub : IFluxAction
    {
    }

    /// <summary>
    /// Emitted by the navigation store when the hub is to be opened.
    /// </summary>
    public class MK_HUB_OPEN_EVT : IFluxEvent
    {
    }

    /// <summary>
    /// Opens a content at the given scene; the store emits the same object to AppNavigator.
    /// </summary>
    public class MK_OPEN_CONTENT : IFluxAction, IFluxEvent
    {
        public ContentInfo Content;
        public string SceneName;
        public UnityAction OnFinish;
        public bool HideTransisitionAnimation;
    }

    /// <summary>
    /// Opens another scene of the content that is already open.
    /// </summary>
    public class MKOpenContentScene : IFluxAction, IFluxEvent
    {
        public string SceneName;
        public UnityAction OnFinish;
        public bool HideTransisitionAnimation;
    }

    /// <summary>
    /// Goes back to the content before the current one, or to the hub.
    /// </summary>
    public class MKOpenPreviousContent : IFluxAction
    {
    }

    /// <summary>
    /// Dispatched by AppNavigator when a scene has been opened; it ends the store's transition.
    /// </summary>
    public class MKFinishedOpeningScene : IFluxAction
    {
    }

    /// <summary>
    /// Opens an app service scene (QR scanner, video player).
    /// </summary>
    public class MK_OPEN_APP_SERVICE : IFluxAction, IFluxEvent
    {
        public AppServiceInfo Service;
    }

    /// <summary>
    /// Dispatched by AppNavigator once a service scene is open.
    /// </summary>
    public class MKServiceOpenened : IFluxAction
    {
    }
}

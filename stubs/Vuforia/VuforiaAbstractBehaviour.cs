// Stand-in for Vuforia (AR tracking SDK): the scene behaviours the app's Vuforia shims derive from; the AR camera never starts.
using System;
using UnityEngine;

namespace Vuforia
{
    public partial interface IUnityPlayer { }
    public partial class NullUnityPlayer : IUnityPlayer { }
    public partial class AndroidUnityPlayer : IUnityPlayer { }
    public partial class IOSUnityPlayer : IUnityPlayer { }
    public partial class PlayModeUnityPlayer : IUnityPlayer { }

    public static partial class VuforiaRuntimeUtilities
    {
        /// <summary>Play mode in the editor; a player build is never in it.</summary>
        public static bool IsPlayMode() { return Application.isEditor; }
    }

    public partial interface IBehaviourComponentFactory { }
    public partial class VuforiaBehaviourComponentFactory : IBehaviourComponentFactory { }

    public static partial class BehaviourComponentFactory
    {
        public static IBehaviourComponentFactory Instance { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public partial class FactorySetter : Attribute { }

    /// <summary>The AR camera behaviour: keeps the player implementation and hands callbacks to the AR controller.</summary>
    public partial class VuforiaAbstractBehaviour : MonoBehaviour
    {
        public static VuforiaAbstractBehaviour Instance { get { return FindObjectOfType<VuforiaAbstractBehaviour>(); } }

        public IUnityPlayer UnityPlayer { get; private set; }
        public bool HasStarted { get { return VuforiaARController.Instance.HasStarted; } }

        protected virtual void Awake() { }

        public void SetUnityPlayerImplementation(IUnityPlayer player) { UnityPlayer = player; }
        public void RegisterVuforiaStartedCallback(Action callback) { VuforiaARController.Instance.RegisterVuforiaStartedCallback(callback); }
        public void RegisterTrackablesUpdatedCallback(Action callback) { VuforiaARController.Instance.RegisterTrackablesUpdatedCallback(callback); }
    }

    public partial class BackgroundPlaneAbstractBehaviour : MonoBehaviour { }
    public partial class CloudRecoAbstractBehaviour : MonoBehaviour { }
    public partial class WebCamAbstractBehaviour : MonoBehaviour { }
}

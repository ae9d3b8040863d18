using System;
using UnityEngine;
using Vuforia;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// AR scene manager: starts Vuforia, tells when tracking is ready, and raises
    /// onKMPackageMarkerRecognized when the package marker is found while tracking and recognition is on.
    /// </summary>
    public class ARManager : MonoBehaviour
    {
        public ARUI uiManager;

        public event Action onKMPackageMarkerRecognized;

        private event Action onTrackingReady;

        public static ARManager Instance { get; private set; }

        public static bool IsReady { get; private set; }

        public bool CanRecognize { get; set; } = true;

        private bool IsTracking { get; set; }

        private void Awake()
        {
            Instance = this;
            IsReady = false;
        }

        private void Start()
        {
            if (VuforiaRuntime.Instance.InitializationState != VuforiaRuntime.InitState.INITIALIZED)
            {
                VuforiaRuntime.Instance.InitVuforia();
            }

            IsReady = true;
            onTrackingReady?.Invoke();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
                IsReady = false;
            }
        }

        /// <summary>
        /// A callback registered once tracking is ready is called at once.
        /// </summary>
        public void RegisterToTrackinReadyEvent(Action callback)
        {
            onTrackingReady += callback;
            if (IsReady)
            {
                callback?.Invoke();
            }
        }

        public void UnregisterToTrackinReadyEvent(Action callback)
        {
            onTrackingReady -= callback;
        }

        public void StartTracking()
        {
            IsTracking = true;
        }

        public void StopTracking()
        {
            IsTracking = false;
        }

        /// <summary>
        /// Called by the tracker when the package marker comes into view.
        /// </summary>
        public void OnMarkerFound()
        {
            if (IsTracking && CanRecognize)
            {
                onKMPackageMarkerRecognized?.Invoke();
            }
        }
    }
}

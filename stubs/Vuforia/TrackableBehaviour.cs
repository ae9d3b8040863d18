// Stand-in for Vuforia (AR tracking SDK): trackables keep their status and tell the registered handlers when the tracker (host or test) changes it.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public partial interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public partial class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { NOT_FOUND, UNKNOWN, UNDEFINED, DETECTED, TRACKED, EXTENDED_TRACKED }

        readonly List<ITrackableEventHandler> m_Handlers = new List<ITrackableEventHandler>();

        public string TrackableName { get; set; } = "";
        public Status CurrentStatus { get; private set; } = Status.NOT_FOUND;

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            if (!m_Handlers.Contains(handler)) m_Handlers.Add(handler);
        }

        public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler) { return m_Handlers.Remove(handler); }

        /// <summary>What the tracker calls each frame with the new status; handlers hear of changes only.</summary>
        public void OnTrackerUpdate(Status newStatus)
        {
            Status previous = CurrentStatus;
            if (previous == newStatus) return;
            CurrentStatus = newStatus;
            foreach (ITrackableEventHandler handler in m_Handlers.ToArray()) handler.OnTrackableStateChanged(previous, newStatus);
        }
    }

    /// <summary>A printed image target; keeps its size in scene units as set up in the scene.</summary>
    public partial class ImageTargetBehaviour : TrackableBehaviour
    {
        public Vector3 Size { get; set; } = Vector3.one;

        public Vector3 GetSize() { return Size; }
    }
    public partial class CylinderTargetAbstractBehaviour : TrackableBehaviour { }
    public partial class WordAbstractBehaviour : TrackableBehaviour { }
    public partial class WireframeBehaviour : MonoBehaviour { }
}

/*
 * Awake disables the Android, iOS and editor tracker components, then re-enables only the Android
 * one and exposes it through CurrentTracker; all three fields must be assigned or Awake fails.
 */
using UnityEngine;


namespace PeldaNor
{
    public class VisageTrackerInitializer : MonoBehaviour
    {
        public VisageTracker CurrentTracker { get; private set; }
        public VisageTrackerAndroid TrackerAndroid;
        public VisageTrackeriOS TrackeriOS;
        public VisageTrackerEditor TrackerEditor;

        private void Awake()
        {
            TrackerAndroid.enabled = false;
            TrackeriOS.enabled = false;
            TrackerEditor.enabled = false;
            TrackerAndroid.enabled = true;
            CurrentTracker = TrackerAndroid;
        }
    }
}

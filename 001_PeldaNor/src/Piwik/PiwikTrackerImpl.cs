using System.Collections.Generic;

namespace Piwik {
    /// <summary>
    /// What a Piwik tracker backend does; PiwikTrackerBehaviour forwards every call to one.
    /// </summary>
    public interface PiwikTrackerImpl {
        void Init(string SiteId, string SiteURL);
        void SendPage(string pageName);
        void SendEvent(string category, string action, string label, int value);
        void SetCustomDimension(int dimensionIndex, string dimensionValue);
    }

    /// <summary>
    /// The Android tracker. No native tracker is linked here, so the calls are kept in a list in
    /// the order they were made.
    /// </summary>
    public class PiwikTrackerAndroidImpl : PiwikTrackerImpl {
        public readonly List<string> Calls = new List<string>();

        public void Init(string SiteId, string SiteURL) {
            Calls.Add("Init(" + SiteId + "," + SiteURL + ")");
        }

        public void SendPage(string pageName) {
            Calls.Add("SendPage(" + pageName + ")");
        }

        public void SendEvent(string category, string action, string label, int value) {
            Calls.Add("SendEvent(" + category + "," + action + "," + label + "," + value + ")");
        }

        public void SetCustomDimension(int dimensionIndex, string dimensionValue) {
            Calls.Add("SetCustomDimension(" + dimensionIndex + "," + dimensionValue + ")");
        }
    }
}

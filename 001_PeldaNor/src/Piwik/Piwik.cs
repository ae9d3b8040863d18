/*
 * Forwards page views, events and custom dimensions from a Unity component to a tracker
 * implementation. The field starts as the dummy implementation; Awake swaps in the Android one and
 * initializes it with the site fields, so calls made before Awake reach the dummy.
 */
using UnityEngine; 

namespace Piwik {
    public class PiwikTrackerBehaviour : MonoBehaviour {
        public string SiteID;
        public string SiteURL;
        public bool Initied { get; private set; }
        private PiwikTrackerImpl _impl = new PiwikTrackerDummyImpl(); 
        
        public void Awake() {
            _impl=new PiwikTrackerAndroidImpl();
            // Keeps this object across scene loads so one initialized tracker serves the whole
            // session.
            DontDestroyOnLoad(gameObject);
            Init();
        }
        
        private void Init() {
            _impl.Init(SiteID, SiteURL);
            // Set only after the implementation's Init returns, so an exception there leaves
            // Initied false.
            Initied=true;
        }

        public void SendPage(string pageName) {
            _impl.SendPage(pageName);
        }
        
        /// <summary>
        /// Shorter overloads fill missing arguments with empty strings and 0, e.g.
        /// SendEvent("menu") becomes SendEvent("menu", "", "", 0).
        /// </summary>
        public void SendEvent(string category, string action, string label) {
            SendEvent(category, action, label, 0);
        }

        public void SendEvent(string category, string action) {
            SendEvent(category, action, "", 0);
        }
        
        public void SendEvent(string category) {
            SendEvent(category, "", "", 0);
        }
        
        public void SendEvent(string category, string action, string label, int value) {
            _impl.SendEvent(category, action, label, value);
        }

        public void SetCustomDimension(int dimensionIndex, string dimensionValue) {
            _impl.SetCustomDimension(dimensionIndex, dimensionValue);
        }
    }

    /// <summary>
    /// Formats each call as a "Would ..." message instead of sending anything.
    /// </summary>
    public class PiwikTrackerDummyImpl : PiwikTrackerImpl {
        public void SetCustomDimension(int dimensionIndex, string dimensionValue) {
            EditorLog("Would setCustomDimension(" + dimensionIndex + "," + dimensionValue + ")");
        }

        public void SendEvent(string category, string action, string label, int value) {
            EditorLog("Would SendEvent(" + category + "," + action + "," + label + "," + value + ")");
        }

        public void Init(string SiteId, string SiteURL) {
            EditorLog("Would Init(" + SiteId + "," + SiteURL + ")");
        }
        public void SendPage(string pageName) {
            EditorLog("Would SendPage(" + pageName + ")");      
        }

        private void EditorLog(string message) {
        }
    }
}

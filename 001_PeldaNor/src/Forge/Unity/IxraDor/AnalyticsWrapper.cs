/*
 * Sends app-start, mode-start and video-play events under one fixed category through the host's
 * analytics delegate. When that delegate is null, the events are dropped silently.
 */
using MKExternal;

namespace Forge.Unity.IxraDor
{
    /// <summary>
    /// Game analytics, sent through the host's TrackAnalyticsEvent when the host set it.
    /// </summary>
    public static class AnalyticsWrapper
    {
        private const string Category = "IxraDor";

        public static void TrackAppStart()
        {
            Track("App Start");
        }

        public static void TrackModeStart(string mode)
        {
            Track("Mode Start", mode);
        }

        public static void TrackVideoPlay()
        {
            Track("Video Play");
        }

        /// <summary>
        /// The three-argument call is used only when a label is given, so TrackModeStart(null)
        /// sends the same two-argument call as the unlabelled events.
        /// </summary>
        private static void Track(string action, string label = null)
        {
            var trackEvent = MKExternalInterface.Instance.TrackAnalyticsEvent;
            if (trackEvent == null)
            {
                return;
            }

            if (label == null)
            {
                trackEvent(Category, action);
            }
            else
            {
                trackEvent(Category, action, label);
            }
        }
    }
}

/*
 * Flux actions that carry analytics: two carry a tracked event and two a screen name, one of those
 * with custom dimensions keyed by number.
 */
using System.Collections.Generic;
using FluxUnity;

namespace PeldaNor
{
    public class MK_ANALYTICS_TRACK_EVENT : IFluxAction
    {
        public AnalyticsTrackEvent AnalyticsTrackEvent;
    }

    public class TrackAnalyticsEventAction : IFluxAction
    {
        public AnalyticsTrackEvent Event;
    }

    public class TrackAnalyticsScreenAction : IFluxAction
    {
        public string ScreenName;
        public Dictionary<int, string> Dimensions;
    }

    public class MK_ANALYTICS_TRACK_SCREEN : IFluxAction
    {
        public string Screen;
    }
}

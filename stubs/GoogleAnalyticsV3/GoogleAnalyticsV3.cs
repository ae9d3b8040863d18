// Stand-in for Google Analytics for Unity (v3): the tracker component keeps the hits it is given; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public partial class GoogleAnalyticsV3 : MonoBehaviour
{
    public readonly List<EventHitBuilder> LoggedEvents = new List<EventHitBuilder>();
    public readonly List<AppViewHitBuilder> LoggedScreens = new List<AppViewHitBuilder>();

    /// <summary>
    /// The plugin's tracker builds the hit and dispatches it when this is called; this stub only
    /// keeps the builder by reference, so later setter calls change what LoggedEvents shows.
    /// </summary>
    public void LogEvent(EventHitBuilder builder) { LoggedEvents.Add(builder); }

    public void LogScreen(AppViewHitBuilder builder) { LoggedScreens.Add(builder); }
}

public partial class EventHitBuilder
{
    public string EventCategory { get; private set; }
    public string EventAction { get; private set; }
    public string EventLabel { get; private set; }
    public long EventValue { get; private set; }
    public readonly Dictionary<int, string> CustomDimensions = new Dictionary<int, string>();

    public EventHitBuilder SetEventCategory(string value) { EventCategory = value; return this; }
    public EventHitBuilder SetEventAction(string value) { EventAction = value; return this; }
    public EventHitBuilder SetEventLabel(string value) { EventLabel = value; return this; }
    public EventHitBuilder SetEventValue(long value) { EventValue = value; return this; }
    public EventHitBuilder SetCustomDimension(int index, string value) { CustomDimensions[index] = value; return this; }
}

public partial class AppViewHitBuilder
{
    public string ScreenName { get; private set; }
    public readonly Dictionary<int, string> CustomDimensions = new Dictionary<int, string>();

    public AppViewHitBuilder SetScreenName(string value) { ScreenName = value; return this; }
    public AppViewHitBuilder SetCustomDimension(int index, string value) { CustomDimensions[index] = value; return this; }
}

// Stand-in for Kochava's Unity SDK (attribution events): the tracker keeps the events it is given; nothing is sent.
using System.Collections.Generic;

namespace KochavaUnity
{
    public static partial class Tracker
    {
        public static readonly List<KeyValuePair<string, string>> SentEvents = new List<KeyValuePair<string, string>>();

        public static void SendEvent(string eventName, string eventData)
        {
            SentEvents.Add(new KeyValuePair<string, string>(eventName, eventData));
        }
    }
}

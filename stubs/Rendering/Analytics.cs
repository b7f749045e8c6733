// Stand-in for the engine's analytics service (UnityEngine.Analytics), written for this project: only what src/ calls.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    // Nothing is sent anywhere: the events are kept, in order, for whoever plays the engine to read.
    public static class Analytics
    {
        public static readonly List<string> sentEvents = new List<string>();

        public static AnalyticsResult CustomEvent(string customEventName)
        {
            sentEvents.Add(customEventName);
            return AnalyticsResult.Ok;
        }
    }
}

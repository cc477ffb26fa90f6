// Stand-in for the Unity engine (UnityEngine.Analytics): plain, no analytics service, calls send nothing.
using System;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, AnalyticsDisabled = 2 }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) => AnalyticsResult.AnalyticsDisabled;
    }

    public static class DataPrivacy
    {
        // No network here: the request fails at once.
        public static void FetchPrivacyUrl(Action<string> success, Action<string> failure = null)
        {
            failure?.Invoke("No network connection");
        }
    }
}

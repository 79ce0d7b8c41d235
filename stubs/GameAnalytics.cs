// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): an analytics service, so design events are recorded and logged here and sent nowhere.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static readonly List<string> DesignEvents = new List<string>();

        public static void NewDesignEvent(string eventName)
        {
            DesignEvents.Add(eventName);
            Debug.Log("GameAnalytics design event: " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            DesignEvents.Add(eventName + ":" + eventValue);
            Debug.Log("GameAnalytics design event: " + eventName + " = " + eventValue);
        }
    }
}

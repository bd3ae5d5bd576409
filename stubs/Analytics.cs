// Stand-in for Unity Analytics (UnityEngine.Analytics): each event is printed instead of sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class AnalyticsEvent
    {
        /// <summary>
        /// Unity's AnalyticsEvent methods return an AnalyticsResult; these return nothing.
        /// </summary>
        public static void ScreenVisit(string screenName) => Send("screen_visit", screenName, null);

        public static void Custom(string customEventName, IDictionary<string, object> eventData) => Send(customEventName, null, eventData);

        public static void GameStart() => Send("game_start", null, null);

        public static void GameOver(string name, IDictionary<string, object> eventData) => Send("game_over", name, eventData);

        static void Send(string eventName, string name, IDictionary<string, object> eventData) =>
            Debug.Log($"Analytics: {eventName} {name} {string.Join(", ", eventData ?? new Dictionary<string, object>())}");
    }
}

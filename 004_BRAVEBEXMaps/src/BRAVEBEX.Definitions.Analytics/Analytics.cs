/*
 * An analytics event has a fixed type, a settable name and string-to-string properties, the last
 * two empty by default. The collector contract is what receives these events.
 */
using System.Collections.Generic;
using BRAVEBEX.Definitions.Analytics.Definitions;

namespace BRAVEBEX.Definitions.Analytics
{
    public class AnalyticsEvent
    {
        public AnalyticsEvent(AnalyticsEventType type)
        {
            Type = type;
        }

        public AnalyticsEventType Type { get; }
        public string Name { get; set; } = "";
        public Dictionary<string, string> Properties { get; set; } = new();
    }

    public interface IAnalyticsCollector
    {
        void CollectEvent(AnalyticsEvent analyticsEvent);
    }
}

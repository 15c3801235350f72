/*
 * Writes each analytics event as one info line in the log4net log.
 */
using System.Linq;
using log4net;

namespace BRAVEBEX.Definitions.Analytics
{
    /// <summary>Collects analytics events into the program's log.</summary>
    public class LogAnalyticsCollector : IAnalyticsCollector
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LogAnalyticsCollector));

        public void CollectEvent(AnalyticsEvent analyticsEvent)
        {
            // Properties become comma-separated key=value pairs in dictionary enumeration order,
            // e.g. {a:1, b:2} gives "Analytics QScore Name: a=1, b=2"; with no properties the line
            // ends after the colon.
            log.Info($"Analytics {analyticsEvent.Type} {analyticsEvent.Name}: "
                + string.Join(", ", analyticsEvent.Properties.Select(p => $"{p.Key}={p.Value}")));
        }
    }
}

using System.Diagnostics;
using BRAVEBEX.DeveloperTools.Performance.EventMonitoring.Definitions;
using log4net;

namespace BRAVEBEX.DeveloperTools.Performance.EventMonitoring.Manager
{
    /// <summary>Logs recorded events with the time since the program started.</summary>
    public static class EventMonitoringManager
    {
        static readonly ILog log = LogManager.GetLogger(typeof(EventMonitoringManager));

        /// <param name="isStart">Whether the event starts (true) or ends (false) the named activity.</param>
        public static void RecordEntry(EventEntry entry, string eventName, bool isStart)
        {
            using var process = Process.GetCurrentProcess();
            // Process.StartTime is local time, so entry.Time must be local too. A start at
            // 10:00:00 and an entry at 10:00:02.5 logs 2500 ms.
            var sinceStart = entry.Time - process.StartTime;
            // The ":0" format rounds to whole milliseconds.
            log.Info($"{entry.Category}/{entry.Source}: {eventName} {(isStart ? "started" : "done")} after {sinceStart.TotalMilliseconds:0} ms");
        }
    }
}

using System;

namespace BRAVEBEX.DeveloperTools.Performance.EventMonitoring.Definitions
{
    /// <summary>Something that happened in the program, for timing analysis.</summary>
    public class EventEntry
    {
        public EventEntry(string category, string source)
        {
            Category = category;
            Source = source;
        }

        public string Category { get; }
        public string Source { get; }
        public DateTime Time { get; } = DateTime.Now;
    }
}

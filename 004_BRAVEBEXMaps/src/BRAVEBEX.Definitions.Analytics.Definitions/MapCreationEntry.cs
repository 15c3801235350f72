using System.Text.Json;

namespace BRAVEBEX.Definitions.Analytics.Definitions
{
    public enum AnalyticsEventType
    {
        QScore
    }

    /// <summary>Analytics record of an offline map export.</summary>
    public class MapCreationEntry
    {
        public long TilesCount { get; set; }
        public int MaxLOD { get; set; }
        public string ExtentAsJson { get; set; } = "";

        /// <summary>The entry as one JSON object; the extent is embedded as JSON, not as a string.</summary>
        public string GetCountlyEntry()
        {
            var extent = string.IsNullOrEmpty(ExtentAsJson) ? (JsonElement?)null : JsonDocument.Parse(ExtentAsJson).RootElement;
            return JsonSerializer.Serialize(new { TilesCount, MaxLOD, Extent = extent });
        }
    }
}

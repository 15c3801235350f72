using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BRAVEBEX.Definitions.JSON
{
    /// <summary>The properties of a GeoJSON feature as text, with the position where they are shown.</summary>
    public class GeoJSONData : IEnumerable<KeyValuePair<string, string>>
    {
        readonly List<KeyValuePair<string, string>> _properties;

        public GeoJSONData(Dictionary<string, object>? properties)
        {
            _properties = (properties ?? new Dictionary<string, object>())
                .Select(p => new KeyValuePair<string, string>(p.Key, p.Value?.ToString() ?? ""))
                .ToList();
        }

        /// <summary>Shows this data to the user (e.g. in a callout).</summary>
        public Func<GeoJSONData, Task>? ShowData { get; set; }

        public double Lat { get; set; }
        public double Lon { get; set; }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _properties.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

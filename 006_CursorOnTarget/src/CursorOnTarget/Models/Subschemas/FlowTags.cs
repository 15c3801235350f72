/*
 * Models the _flow-tags_ element as FlowTag key/value attribute pairs. SystemFlowTags is a
 * dictionary view rebuilt from the list on each read and replacing the list on write, and the
 * optional version attribute goes through the hidden VersionXML proxy.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace CursorOnTarget.Models.Subschemas;

[XmlRoot("_flow-tags_")]
public class FlowTags
{
    [XmlElement("FlowTag")]
    public List<FlowTag> FlowTagsList { get; set; } = [];

    [XmlIgnore]
    public Dictionary<string, string> SystemFlowTags
    {
        // Duplicate keys make ToDictionary throw, and edits to the returned dictionary never reach
        // FlowTagsList.
        get => FlowTagsList.ToDictionary(ft => ft.Key, ft => ft.Value);
        set => FlowTagsList = 
            value.Select(kv => new FlowTag() { Key = kv.Key, Value = kv.Value }).ToList(); 
    }

    [XmlIgnore]
    public decimal? Version { get; set; }
    [XmlAttribute("version")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public decimal VersionXML
    {
        get => Version ?? default;
        set => Version = value;
    }
    /// <summary>
    /// Leaves the version attribute out when Version is null, so a missing value is not written as
    /// 0.
    /// </summary>
    public bool ShouldSerializeVersionXML() => Version.HasValue;
}

public class FlowTag
{
    [XmlAttribute("key")]
    public required string Key { get; set; } = string.Empty;

    [XmlAttribute("value")]
    public required string Value { get; set; } = string.Empty;
}

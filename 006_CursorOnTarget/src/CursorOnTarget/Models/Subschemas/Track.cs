using System.Xml.Serialization;

namespace CursorOnTarget.Models.Subschemas;

/// <summary>
/// The track element shall be used to convey movement vector information in a CoT event.
/// </summary>
[XmlRoot("track")]
public class Track
{
    /// <summary>
    /// Direction of motion with respect to true north, in degrees.
    /// </summary>
    [XmlAttribute("course")]
    public decimal Course { get; set; }

    /// <summary>
    /// Magnitude of motion, in meters per second.
    /// </summary>
    [XmlAttribute("speed")]
    public decimal Speed { get; set; }
}

using System.Xml.Serialization;

namespace CursorOnTarget.Models;

/// <summary>
/// The event element is the root element of the Cursor On Target XML Data Model.
/// </summary>
[XmlRoot("event")]
public class Event
{
    /// <summary>
    /// The version number to be included in this attribute is 2.0.
    /// The version attribute for event shall record the version of the CoT spec to which this event conforms to.
    /// </summary>
    /// <WARNING>
    /// This must remain a decimal type to remain compatible with most CoT receiving systems
    /// </WARNING>
    [XmlAttribute("version")]
    public required decimal Version { get; set; } = 2.0M;

    /// <summary>
    /// The uid attribute shall be used to convey a unique identifier for an event.
    /// </summary>
    [XmlAttribute("uid")]
    public required string Uid { get; set; } = string.Empty;

    /// <summary>
    /// These optional string attributes are omitted when null. The protobuf mapping turns an empty
    /// string back into null.
    /// </summary>
    [XmlAttribute("access")]
    public string? Access { get; set; }

    [XmlAttribute("qos")]
    public string? Qos { get; set; }

    [XmlAttribute("opex")]
    public string? Opex { get; set; }

    /// <summary>
    /// The time attribute shall be used to convey when the CoT event was generated.
    /// </summary>
    [XmlAttribute("time")]
    public required DateTime Time { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// The type attribute shall be used to convey a characterization of an event.
    /// The type attribute specified as an enumeration of event type contained in Appendix A.
    /// </summary>
    [XmlAttribute("type")]
    public required string Type { get; set; } = string.Empty;

    /// <summary>
    /// The start attribute shall be used to indicate when a event begins.
    /// </summary>
    [XmlAttribute("start")]
    public required DateTime Start { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// The stale attribute shall be used to indicate when the information in a CoT message becomes invalid.
    /// </summary>
    [XmlAttribute("stale")]
    public required DateTime Stale { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// The how attribute shall be used to convey how the location information was derived.
    /// The how attribute specified as an enumeration of event type contained in Appendix B
    /// </summary>
    [XmlAttribute("how")]
    public required string How { get; set; } = string.Empty;

    /// <summary>
    /// The point element shall be used to convey location related information.
    /// </summary>
    [XmlElement("point")]
    public required Point Point { get; set; } = new Point() { Latitude = 0, Longitude = 0, HeightAboveEllipsoid = 0, CircularError = 0, LinearError = 0 };

    /// <summary>
    /// the detail extension point provides extensibility to CoT, and allows for raw content to be conveyed through the CoT model. The detail element shall be used to communicate information from the originating mechanism which does not have a place in traditional CoT.
    /// </summary>
    [XmlElement("detail", IsNullable = true)]
    public Detail? Detail { get; set; }
    /// <summary>
    /// Without this, a null Detail would be written as a nil detail element, because IsNullable is
    /// true.
    /// </summary>
    public bool ShouldSerializeDetail()
    {
        return Detail != null;
    }
}

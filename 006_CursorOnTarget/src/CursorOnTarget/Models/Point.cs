using System.Xml.Serialization;

namespace CursorOnTarget.Models;

/// <summary>
/// The Point element shall convey an event’s location
/// </summary>
[XmlRoot("point")]
public class Point
{
    /// <summary>
    /// WGS-84 Latitude
    /// </summary>
    [XmlAttribute("lat")]
    public required decimal Latitude { get; set; }

    /// <summary>
    /// WGS-84 Longitude
    /// </summary>
    [XmlAttribute("lon")]
    public required decimal Longitude { get; set; }

    /// <summary>
    /// Unknown Value when missing
    /// </summary>
    [XmlAttribute("hae")]
    public required decimal HeightAboveEllipsoid { get; set; }

    /// <summary>
    /// Unknown Value when missing
    /// </summary>
    [XmlAttribute("ce")]
    public required decimal CircularError { get; set; } = 9999999;

    /// <summary>
    /// Unknown Value when missing
    /// </summary>
    [XmlAttribute("le")]
    public required decimal LinearError { get; set; } = 9999999;
}

using CursorOnTarget.Models.Subschemas;
using System.Xml.Serialization;

namespace CursorOnTarget.Models;
/// <summary>
/// The detail extension point provides extensibility to CoT, and allows for raw context to be conveyed through the CoT model. The detail element shall be used to communicate information from the originating mechanism which doesnt have a place in traditional CoT.
/// </summary>
[XmlRoot("detail")]
public class Detail
{
    // sorted in alphabetical order by xml tag name
    [XmlElement("contact", IsNullable = true)]
    public Contact? Contact { get; set; }
    /// <summary>
    /// XmlSerializer finds a ShouldSerialize method for a property by its name. When it returns
    /// false, the element is left out entirely. So a null child is omitted instead of being written
    /// as an xsi:nil element, even though IsNullable is true.
    /// </summary>
    public bool ShouldSerializeContact()
    {
        return Contact != null;
    }

    /// <summary>
    /// The underscores are part of the tag name. It must match exactly for flow tags to be read
    /// back.
    /// </summary>
    [XmlElement("_flow-tags_", IsNullable = true)]
    public FlowTags? FlowTags { get; set; }
    public bool ShouldSerializeFlowTags()
    {
        return FlowTags != null;
    }
    
    [XmlElement("image",  IsNullable = true)]
    public Image? Image { get; set; }
    public bool ShouldSerializeImage()
    {
        return Image != null;
    }

    /// <summary>
    /// This element shall be used to relate an event to another event. This relationship type shall be defined by the type attribute.
    /// </summary>
    [XmlElement("link", IsNullable = true)]
    public Link? Link { get; set; }
    public bool ShouldSerializeLink()
    {
        return Link != null;
    }

    /// <summary>
    /// The remarks element shall be used to convey any remarks associated with a CoT event.
    /// </summary>
    [XmlElement("remarks", IsNullable = true)]
    public Remarks? Remarks { get; set; }
    public bool ShouldSerializeRemarks()
    {
        return Remarks != null;
    }

    /// <summary>
    /// DJI Saved Session Tracking and Measurements
    /// </summary>
    [XmlElement("request", IsNullable = true)]
    public Request? Request { get; set; }
    public bool ShouldSerializeRequest()
    {
        return Request != null;
    }

    /// <summary>
    /// This element shall be used to indicate information about a sensor is attached to the entity represented by a CoT event.
    /// </summary>
    [XmlElement("sensor", IsNullable = true)]
    public Sensor? Sensor { get; set; }
    public bool ShouldSerializeSensor()
    {
        return Sensor != null;
    }

    /// <summary>
    /// The shape element shall be used when providing geospatial geometry information in a CoT event.
    /// </summary>
    [XmlElement("shape", IsNullable = true)]
    public Shape? Shape { get; set; }
    public bool ShouldSerializeShape()
    {
        return Shape != null;
    }

    [XmlElement("spatial", IsNullable = true)]
    public Spatial? Spatial { get; set; }
    public bool ShouldSerializeSpatial()
    {
        return Spatial != null;
    }

    /// <summary>
    /// The track element shall be used to convey movement vector information in a CoT event.
    /// </summary>
    [XmlElement("track", IsNullable = true)]
    public Track? Track { get; set; }
    public bool ShouldSerializeTrack()
    {
        return Track != null;
    }

    /// <summary>
    /// Elements are written in declaration order. Keep the alphabetical order when adding a child,
    /// so the output order stays predictable.
    /// </summary>
    [XmlElement("uid", IsNullable = true)]
    public Uid? Uid { get; set; }
    public bool ShouldSerializeUid()
    {
        return Uid != null;
    }

    [XmlElement("usericon",  IsNullable = true)]
    public UserIcon? UserIcon { get; set; }
    public bool ShouldSerializeUserIcon()
    {
        return UserIcon != null;
    }
}

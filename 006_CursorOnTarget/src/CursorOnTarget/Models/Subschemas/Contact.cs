using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace CursorOnTarget.Models.Subschemas;

/// <summary>
/// The contact element shall be used to specify contact information required to make contact with the entity represented by a CoT event.
/// </summary>
[XmlRoot("contact")]
public class Contact
{
    /// <summary>
    /// The callsign attribute shall contain the callsign of the referenced entity.
    /// </summary>
    [XmlAttribute("callsign")]
    public string? Callsign { get; set; }

    /// <summary>
    /// The email attribute shall contain the email address of the entity referenced by a CoT event.
    /// </summary>
    [XmlAttribute("email")]
    public string? Email { get; set; }

    /// <summary>
    /// The freq attribute shall contain the frequency of the entity referenced by a CoT event.
    /// </summary>        
    [XmlIgnore]
    public decimal? Freq { get; set; }
    /// <summary>
    /// XmlSerializer cannot write a nullable value type as an attribute. Freq is therefore ignored,
    /// and this non-nullable property carries the freq attribute for it.
    /// </summary>
    [XmlAttribute("freq")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public decimal FreqXML
    {
        // A null Freq reads as 0 here. ShouldSerializeFreqXML still suppresses the attribute, so 0
        // is never written for a missing value.
        get => Freq ?? default;
        set => Freq = value;
    }
    /// <summary>
    /// The name must match the property that carries the attribute, not Freq, or the serializer
    /// will not call it.
    /// </summary>
    public bool ShouldSerializeFreqXML() => Freq.HasValue;

    /// <summary>
    /// The dsn attribute shall contain the data services network number of the entity referenced by a CoT event.
    /// </summary>        
    [XmlAttribute("dsn")]
    public string? Dsn { get; set; }

    /// <summary>
    /// The phone attribute shall contain the cell phone type number of the entity referenced by a CoT event.
    /// </summary>
    [XmlAttribute("phone")]
    public string? Phone { get; set; }

    /// <summary>
    /// The modulation attribute shall contain the RF modulation of the entity referenced by a CoT event.
    /// Valid modulations include AMFM, FM and AM.
    /// </summary>
    [XmlAttribute("modulation")]
    public string? Modulation { get; set; }

    /// <summary>
    /// The hostname attribute shall contain the host name of the entity referenced by a CoT event.
    /// The value of this attribute shall be empty if the entity does not have a host name.
    /// </summary>
    [XmlAttribute("hostname")]
    public string? Hostname { get; set; }

    /// <summary>
    /// The version attribute shall contain the plugin version of the entity referenced by a CoT event.
    /// </summary>
    [XmlIgnore]
    public decimal? Version { get; set; }
    /// <summary>
    /// Same pattern as FreqXML. Version stays null unless the attribute is present.
    /// </summary>
    [XmlAttribute("version")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public decimal VersionXML
    {
        get => Version ?? default;
        set => Version = value;
    }
    public bool ShouldSerializeVersionXML() => Version.HasValue;
}

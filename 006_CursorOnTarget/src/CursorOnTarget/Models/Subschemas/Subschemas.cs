using System.Drawing.Imaging;
using System.Runtime.Versioning;
using System.Xml.Serialization;

namespace CursorOnTarget.Models.Subschemas;

/// <summary>
///     An image attached to a CoT event, either embedded as Base64 data or referenced by URL.
/// </summary>
/// <param name="Mime">The mimetype of the resource at the supplied URL. [DEFAULT=image/png]</param>
/// <param name="Width">The horizontal size of the image. [DEFAULT=0]</param>
/// <param name="Height">The vertical size of the image. [DEFAULT=0]</param>
/// <param name="Georegistered">Indicates whether the image is georegistered or not. [DEFAULT=false]</param>
/// <param name="Source">A short description of the origin/producer of this image.</param>
/// <param name="Resolution">The size of a single pixel in the image in meters. [DEFAULT=0]</param>
/// <param name="Url">A URL that resolves to an image resource. Should implement the wildcards included</param>
/// <param name="Fov">Field of view in degrees if horizontal. Takes precedence over resolution. [DEFAULT=0]</param>
/// <param name="Version">Schema version. [SCHEMA_VERSION]</param>
/// <param name="Size">Size of the image in Bytes. [DEFAULT=0]</param>
/// <param name="Analysis">
///     Indicates whether the image is a thematic image suitable for display and automated analysis.
///     [DEFAULT=false]
/// </param>
/// <param name="Reason">An enumerated reason for the image, valid options are "warn", "alert", "info" and "meta". []</param>
/// <param name="Bands">Image bands normally an integer 1 to 4. [DEFAULT=1]</param>
/// <param name="Mimecsv">A Comma-Seperated Value list of alternative mimetypes available at the URL.</param>
/// <param name="North">The azimuth, in degrees, of the top of the image relative to True North. [DEFAULT=0]</param>
/// <param name="Quality">The compression level/quality of the image, 0 no loss 100 max loss. [DEFAULT=0]</param>
[XmlRoot("image")]
public class Image
{
    /// <summary>
    ///     Initializes an instance of the <see cref="Image" /> class.
    /// </summary>
    public Image()
    {
    }

    /// <summary>
    ///     Initializes an instance of the <see cref="Image" /> class from a System.Drawing.Image instance.
    /// </summary>
    /// <param name="image">Image to use as source material</param>
    [SupportedOSPlatform("windows")]
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public Image(System.Drawing.Image image)
    {
        // The image is re-encoded in its own raw format, so the Base64 text holds the same file
        // format the image came from.
        using (var ms = new MemoryStream())
        {
            image.Save(ms, image.RawFormat);
            // Content and Mime are both assigned in this constructor, which the
            // SetsRequiredMembers attribute promises to the compiler. Dropping either assignment
            // would leave a required member at its initializer without a compile error.
            this.Content = Convert.ToBase64String(ms.ToArray());
        }

        // The MIME type comes from the installed encoders, matched by format GUID. A format with
        // no installed encoder leaves Mime empty instead of throwing.
        var imageCodecInfo = ImageCodecInfo.GetImageEncoders()
            .FirstOrDefault(c => c.FormatID == image.RawFormat.Guid);
        this.Mime = imageCodecInfo?.MimeType ?? string.Empty;
        // Setting Width and Height makes their attributes appear in the output. The other optional
        // values stay null and are left out.
        this.Width = image.Width;
        this.Height = image.Height;
    }

    /// Base64 encoded image data.
    [XmlText]
    public required string Content { get; set; } = string.Empty;

    /// <summary>
    /// The mimetype of the resource at the supplied URL.
    /// </summary>
    [XmlAttribute("mime")]
    public required string Mime { get; set; } = string.Empty;

    /// <summary>
    ///     Gets a System.Drawing.Image reference for the image.
    /// </summary>
    /// <returns>Image instance</returns>
    [SupportedOSPlatform("windows")]
    public System.Drawing.Image? GetImage()
    {
        // Invalid Base64, or bytes that are not a readable image, both return null instead of
        // throwing.
        try
        {
            var imageBytes = Convert.FromBase64String(this.Content);
            // The stream is not disposed, because an image created with FromStream needs its
            // stream for as long as the image is used.
            var ms = new MemoryStream(imageBytes);
            return System.Drawing.Image.FromStream(ms);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    ///     The horizontal size of the image.
    /// </summary>
    [XmlIgnore]
    public long? Width { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Width"/> property.
    /// </summary>
    [XmlAttribute("width")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public long WidthXML
    {
        // XmlSerializer cannot write a nullable value type as an attribute, so Width is ignored
        // and this non-null shim carries the "width" attribute. The getter's 0 is never written,
        // since ShouldSerializeWidthXML keeps the attribute out while Width is null.
        get => this.Width ?? default;
        set { this.Width = value; }
    }
    /// <summary>
    /// XmlSerializer finds this method by its ShouldSerialize{Property} name. Renaming the shim
    /// without renaming this method would make the attribute always written. Reading a document
    /// without the attribute leaves Width null.
    /// </summary>
    public bool ShouldSerializeWidthXML() => Width.HasValue;
    /// <summary>
    ///     The vertical size of the image.
    /// </summary>
    [XmlIgnore]
    public long? Height { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Height"/> property.
    /// </summary>
    [XmlAttribute("height")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public long HeightXML
    {
        // Same pattern as WidthXML: a missing "height" attribute leaves Height null, and an
        // explicit height="0" gives 0, not null.
        get => this.Height ?? default;
        set { this.Height = value; }
    }
    public bool ShouldSerializeHeightXML() => Height.HasValue;
    /// <summary>
    ///     Mandatory if multiple image tags. Possible options are "FOV", "Cutter", "MDL", "Other"
    /// </summary>
    [XmlAttribute("type")]
    public string? Type { get; set; }

    /// <summary>
    ///     Indicates whether the image is georegistered or not.
    /// </summary>
    [XmlIgnore]
    public bool? Georegistered { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Georegistered"/> property.
    /// </summary>
    [XmlAttribute("georegistered")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool GeoregisteredXML
    {
        // A null Georegistered leaves the attribute out. The documented default of false is not
        // applied on read, so an absent attribute stays null.
        get => this.Georegistered ?? default;
        set { this.Georegistered = value; }
    }
    public bool ShouldSerializeGeoregisteredXML() => Georegistered.HasValue;
    /// <summary>
    ///     A short description of the origin/producer of this image.
    /// </summary>
    [XmlAttribute("source")]
    public string? Source { get; set; }

    /// <summary>
    ///     The size of a single pixel in the image in meters.
    /// </summary>
    [XmlIgnore]
    public decimal? Resolution { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Resolution"/> property.
    /// </summary>
    [XmlAttribute("resolution")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal ResolutionXML
    {
        // Decimal attributes are written with invariant formatting and keep their scale, so 0.50m
        // is written as "0.50".
        get => this.Resolution ?? default;
        set { this.Resolution = value; }
    }
    public bool ShouldSerializeResolutionXML() => Resolution.HasValue;
    /// <summary>
    ///     A URL that resolves to an image resource. Should implement the wildcards included
    /// </summary>
    [XmlAttribute("url")]
    public string? Url { get; set; }

    /// <summary>
    ///     Field of view in degrees. Takes precedence over resolution.
    /// </summary>
    [XmlIgnore]
    public decimal? Fov { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Fov"/> property.
    /// </summary>
    [XmlAttribute("fov")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal FovXML
    {
        // Fov is written only when set. Setting it does not clear Resolution, so both may be
        // written together.
        get => this.Fov ?? default;
        set { this.Fov = value; }
    }
    public bool ShouldSerializeFovXML() => Fov.HasValue;
    /// <summary>
    ///     Schema version.
    /// </summary>
    [XmlIgnore]
    public decimal? Version { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Version"/> property.
    /// </summary>
    [XmlAttribute("version")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal VersionXML
    {
        // Version is never filled in by this class; it is written only when the caller sets it.
        get => this.Version ?? default;
        set { this.Version = value; }
    }
    public bool ShouldSerializeVersionXML() => Version.HasValue;
    /// <summary>
    ///     Size of the image in Bytes.
    /// </summary>
    [XmlIgnore]
    public long? Size { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Size"/> property.
    /// </summary>
    [XmlAttribute("size")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public long SizeXML
    {
        // Size is not derived from Content. The System.Drawing constructor leaves it null, so no
        // size attribute is written for those images.
        get => this.Size ?? default;
        set { this.Size = value; }
    }
    public bool ShouldSerializeSizeXML() => Size.HasValue;
    /// <summary>
    ///     Indicates whether the image is a thematic image suitable for display and automated analysis.
    /// </summary>
    [XmlIgnore]
    public bool? Analysis { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Analysis"/> property.
    /// </summary>
    [XmlAttribute("analysis")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool AnalysisXML
    {
        // Analysis has three states: null leaves the attribute out, while false is written
        // explicitly as "false".
        get => this.Analysis ?? default;
        set { this.Analysis = value; }
    }
    public bool ShouldSerializeAnalysisXML() => Analysis.HasValue;
    /// <summary>
    ///     An enumerated reason for the image.
    ///     Valid options are "warn", "alert", "info" and "meta"
    /// </summary>
    [XmlAttribute("reason")]
    public string? Reason { get; set; }

    /// <summary>
    ///     Image bands normally an integer 1 to 4.
    /// </summary>
    [XmlIgnore]
    public long? Bands { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Bands"/> property.
    /// </summary>
    [XmlAttribute("bands")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public long BandsXML
    {
        // Bands is not limited to 1 to 4; any long is written as given. An absent attribute leaves
        // Bands null rather than the documented 1.
        get => this.Bands ?? default;
        set { this.Bands = value; }
    }
    public bool ShouldSerializeBandsXML() => Bands.HasValue;
    /// <summary>
    ///     A Comma-Seperated Value list of alternative mimetypes available at the URL.
    /// </summary>
    [XmlAttribute("mimecsv")]
    public string? Mimecsv { get; set; }

    /// <summary>
    ///     The azimuth, in degrees, of the top of the image relative to True North.
    /// </summary>
    [XmlIgnore]
    public decimal? North { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="North"/> property.
    /// </summary>
    [XmlAttribute("north")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal NorthXML
    {
        // North is written as given, with no wrapping or clamping, so 370 is written as 370.
        get => this.North ?? default;
        set { this.North = value; }
    }
    public bool ShouldSerializeNorthXML() => North.HasValue;
    /// <summary>
    ///     The compression level/quality of the image, 0 no loss 100 max loss.
    /// </summary>
    [XmlAttribute("quality")]
    public string? Quality { get; set; }
}

/// <summary>
///     The location and type of another data-source relative to the primary <see cref="CotEvent.Point" />.
/// </summary>
/// <param name="ParentCallsign">Equivalent to $ callsign from parent CoT event. []</param>
/// <param name="Uid">UID of a related CoT Event.</param>
/// <param name="Type">The type of the link object.</param>
/// <param name="Relation">Mandatory relation type, i.e. what should I do with this link?</param>
/// <param name="Version">Schema version. [SCHEMA_VERSION]</param>
/// <param name="Url">A URL where the link Object can be retrieved. Should implement the wildcards included here.</param>
/// <param name="Remarks">Remarks about the related object.</param>
/// <param name="Mime">The mimetype of the resource at the supplied URL.</param>
[XmlRoot("link")]
public class Link
{
    /// <summary>
    ///     Initializes an instance of the <see cref="Link" /> class.
    /// </summary>
    public Link()
    {
    }

    /// <summary>
    ///     Equivalent to $ callsign from parent CoT event
    /// </summary>
    [XmlAttribute("parent_callsign")]
    public string? ParentCallsign { get; set; }

    /// <summary>
    ///     Mandatory relation type, i.e. what should I do with this link
    /// </summary>
    [XmlAttribute("relation")]
    public required string Relation { get; set; } = string.Empty;

    /// <summary>
    ///     UID of a related CoT Event
    /// </summary>
    [XmlAttribute("uid")]
    public required string Uid { get; set; } = string.Empty;

    /// <summary>
    ///     The type of the link object.
    /// </summary>
    [XmlAttribute("type")]
    public required string Type { get; set; } = string.Empty;

    /// <summary>
    ///     A URL where the link Object can be retrieved. Should implement the wildcards included here.
    /// </summary>
    [XmlAttribute("url")]
    public string? Url { get; set; }

    /// <summary>
    ///     A description of the Object pointed to by this link
    /// </summary>
    [XmlAttribute("remarks")]
    public string? Remarks { get; set; }

    /// <summary>
    ///     The mimetype of the resource at the supplied URL.
    /// </summary>
    [XmlAttribute("mime")]
    public string? Mime { get; set; }

    /// <summary>
    ///     Schema version.
    /// </summary>
    [XmlIgnore]
    public decimal? Version { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Version"/> property.
    /// </summary>
    [XmlAttribute("version")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal VersionXML
    {
        // Relation, Uid and Type are required only for object initializers. XmlSerializer uses the
        // parameterless constructor, so a document missing them leaves the empty-string
        // initializers, which are then written back as empty attributes.
        get => this.Version ?? default;
        set { this.Version = value; }
    }
    public bool ShouldSerializeVersionXML() => Version.HasValue;
}

/// <summary>
///     Remarks about any CoT event or event related objects.
/// </summary>
/// <param name="Content">Remarks about the CoT event.</param>
/// <param name="Source">Optional attribation for the source of the remarks. E.g. a link UID or other URI.</param>
/// <param name="Time">Optional time indicating when the remarks were generated.</param>
/// <param name="Version">Schema version. [SCHEMA_VERSION]</param>
/// <param name="To">Optional indicator of who the remarks were directed to.</param>
/// <param name="Keywords">Optional comma seperated list of keywords</param>
[XmlRoot("remarks")]
public class Remarks
{
    /// <summary>
    ///     Initializes an instance of the <see cref="Remarks" /> class.
    /// </summary>
    public Remarks()
    {
    }

    /// <summary>
    ///     Remarks about the CoT event.
    /// </summary>
    [XmlText]
    public required string Content { get; set; } = string.Empty;

    /// <summary>
    ///     Optional attribation for the source of the remarks.
    ///     E.g. a link UID or other URI.
    /// </summary>
    [XmlAttribute("source")]
    public string? Source { get; set; }

    /// <summary>
    ///     Optional time indicating when the remarks were generated.
    /// </summary>
    [XmlIgnore]
    public DateTime? Time { get; set; }
    /// <summary>
    /// XML Serialization shim for the <see cref="Time"/> property.
    /// </summary>
    [XmlAttribute("time")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public DateTime TimeXML
    {
        // DateTime.MinValue only fills the getter and is never written, because
        // ShouldSerializeTimeXML returns false while Time is null. The written text follows the
        // value's DateTimeKind: a UTC value ends in "Z", and an unspecified one carries no offset.
        get => this.Time ?? DateTime.MinValue;
        set { this.Time = value; }
    }
    /// <summary>
    /// Keeping this method's name in step with TimeXML is what makes the time attribute optional.
    /// </summary>
    public bool ShouldSerializeTimeXML() => Time.HasValue;
    /// <summary>
    ///     Optional indicator of who the remarks were directed to.
    /// </summary>
    [XmlAttribute("to")]
    public string? To { get; set; }

    /// <summary>
    ///     Optional comma seperated list of keywords
    /// </summary>
    [XmlAttribute("keywords")]
    public string? Keywords { get; set; }

    /// <summary>
    ///     Schema version.
    /// </summary>
    [XmlIgnore]
    public decimal? Version { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Version"/> property.
    /// </summary>
    [XmlAttribute("version")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal VersionXML
    {
        get => this.Version ?? default;
        set { this.Version = value; }
    }
    public bool ShouldSerializeVersionXML() => Version.HasValue;
}

/// <summary>
///     A request control message expressing a request or notification of scanner task.
/// </summary>
/// <param name="Notify">
///     E-mail to be notified when collection is complete. A null string implies no
///     notification. [DEFAULT=NONE]
/// </param>
/// <param name="To">UID to be copied in stream. [DEFAULT=TECHASAT]</param>
/// <param name="Authority">Digital Signature of the person/system requesting this collection.</param>
/// <param name="Version">Schema version. [SCHEMA_VERSION]</param>
/// <param name="StreamTo">AGI Stream Name -- will use current stream, otherwise this name</param>
/// <param name="WilcoBy">
///     time at which (if set), an end time is added the initiating task such that the scanner will WILCO
///     an IR Collection at that time
/// </param>
/// <param name="Priority">
///     priority of this request (similar to Task priorities) Valid Options: Low Medium High
///     [DEFAULT=Medium]
/// </param>
[XmlRoot("request")]
public class Request
{
    /// <summary>
    ///     Initializes an instance of the <see cref="Request" /> class.
    /// </summary>
    public Request()
    {
    }

    /// <summary>
    ///     E-mail to be notified when collection is complete.
    ///     A null string implies no notification.
    /// </summary>
    [XmlAttribute("notify")]
    public required string Notify { get; set; } = string.Empty;

    /// <summary>
    ///     UID to be copied in stream
    /// </summary>
    [XmlAttribute("to")]
    public string? To { get; set; }

    /// <summary>
    ///     Digital Signature of the person/system requesting this collection.
    /// </summary>
    [XmlAttribute("authority")]
    public string? Authority { get; set; }

    /// <summary>
    ///     AGI Stream Name -- will use current stream, otherwise this name
    /// </summary>
    [XmlAttribute("streamto")]
    public string? StreamTo { get; set; }

    /// <summary>
    ///     time at which (if set), an end time is added the initiating task such that the scanner will WILCO an IR Collection at that time
    /// </summary>
    [XmlIgnore]
    public DateTime? WilcoBy { get; set; }
    /// <summary>
    /// XML Serialization shim for the <see cref="WilcoBy"/> property.
    /// </summary>
    [XmlAttribute("wilcoby")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public DateTime WilcoByXML
    {
        // Same pattern as Remarks.TimeXML: MinValue is never written, and a wilcoby attribute that
        // is read sets WilcoBy to a value.
        get => this.WilcoBy ?? DateTime.MinValue;
        set { this.WilcoBy = value; }
    }
    public bool ShouldSerializeWilcoByXML() => WilcoBy.HasValue;
    /// <summary>
    ///     priority of this request (similar to Task priorities)
    ///     Valid Options: Low Medium High
    ///     [DEFAULT=Medium]
    /// </summary>
    [XmlAttribute("priority")]
    public string? Priority { get; set; }

    /// <summary>
    ///     Schema version.
    /// </summary>
    [XmlIgnore]
    public decimal? Version { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Version"/> property.
    /// </summary>
    [XmlAttribute("version")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal VersionXML
    {
        // Notify is required only at compile time. A document without a notify attribute
        // deserializes with an empty string, and an empty Notify is still written as notify="".
        get => this.Version ?? default;
        set { this.Version = value; }
    }
    public bool ShouldSerializeVersionXML() => Version.HasValue;
}

/// <summary>
///     A representation of FOV and sensor type metadata for image and video. Notably also used as a part of a camera
///     Feed definition.
/// </summary>
[XmlRoot("sensor")]
public class Sensor
{
    /// <summary>
    ///     Azimuth in degrees.
    /// </summary>
    [XmlIgnore]
    public decimal? Azimuth { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Azimuth"/> property.
    /// </summary>
    [XmlAttribute("azimuth")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal AzimuthXML
    {
        // Sensor angles are stored as given, in degrees, with no range check or normalization.
        get => this.Azimuth ?? default;
        set { this.Azimuth = value; }
    }
    public bool ShouldSerializeAzimuthXML() => Azimuth.HasValue;
    /// <summary>
    ///     Elevation in degrees.
    /// </summary>
    [XmlIgnore]
    public decimal? Elevation { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Elevation"/> property.
    /// </summary>
    [XmlAttribute("elevation")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal ElevationXML
    {
        get => this.Elevation ?? default;
        set { this.Elevation = value; }
    }
    public bool ShouldSerializeElevationXML() => Elevation.HasValue;
    /// <summary>
    ///     Roll in degrees.
    /// </summary>
    [XmlIgnore]
    public decimal? Roll { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Roll"/> property.
    /// </summary>
    [XmlAttribute("roll")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal RollXML
    {
        get => this.Roll ?? default;
        set { this.Roll = value; }
    }
    public bool ShouldSerializeRollXML() => Roll.HasValue;
    /// <summary>
    ///     Horizontal FOV in degrees.
    /// </summary>
    [XmlIgnore]
    public decimal? Fov { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Fov"/> property.
    /// </summary>
    [XmlAttribute("fov")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal FovXML
    {
        // Fov is the horizontal field of view. Vfov is a separate optional value, and either may
        // be written without the other.
        get => this.Fov ?? default;
        set { this.Fov = value; }
    }
    public bool ShouldSerializeFovXML() => Fov.HasValue;
    /// <summary>
    ///     Vertical FOV in degrees.
    /// </summary>
    [XmlIgnore]
    public decimal? Vfov { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Vfov"/> property.
    /// </summary>
    [XmlAttribute("vfov")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal VfovXML
    {
        get => this.Vfov ?? default;
        set { this.Vfov = value; }
    }
    public bool ShouldSerializeVfovXML() => Vfov.HasValue;
    /// <summary>
    ///     Azimuth of the top of the image in degrees relative to True North.
    /// </summary>
    [XmlIgnore]
    public decimal? North { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="North"/> property.
    /// </summary>
    [XmlAttribute("north")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal NorthXML
    {
        get => this.North ?? default;
        set { this.North = value; }
    }
    public bool ShouldSerializeNorthXML() => North.HasValue;
    /// <summary>
    ///     Schema version.
    /// </summary>
    [XmlIgnore]
    public decimal? Version { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Version"/> property.
    /// </summary>
    [XmlAttribute("version")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal VersionXML
    {
        get => this.Version ?? default;
        set { this.Version = value; }
    }
    public bool ShouldSerializeVersionXML() => Version.HasValue;
    /// <summary>
    ///     The sensor type.
    /// </summary>
    [XmlAttribute("type")]
    public string? Type { get; set; }

    /// <summary>
    ///     The name of the sensor optics or Model.
    /// </summary>
    [XmlAttribute("model")]
    public string? Model { get; set; }

    /// <summary>
    ///     Distance to footprint in meters.
    /// </summary>
    [XmlIgnore]
    public decimal? Range { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Range"/> property.
    /// </summary>
    [XmlAttribute("range")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal RangeXML
    {
        // Range is in meters, while Ellipse sizes are in feet.
        get => this.Range ?? default;
        set { this.Range = value; }
    }
    public bool ShouldSerializeRangeXML() => Range.HasValue;
}

/// <summary>
///     A Detailed shape definition used when a point cannot represent the actual target area.
/// </summary>
[XmlRoot("shape")]
public class Shape
{
    /// <summary>
    ///     Schema version.
    /// </summary>
    [XmlIgnore]
    public decimal? Version { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Version"/> property.
    /// </summary>
    [XmlAttribute("version")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal VersionXML
    {
        get => this.Version ?? default;
        set { this.Version = value; }
    }
    public bool ShouldSerializeVersionXML() => Version.HasValue;
    /// <summary>
    ///     A 2D elliptical shape drawn on top of the regular point. Follows the CUI ellipse schema.
    /// </summary>
    [XmlElement("ellipse", IsNullable = true)]
    public Ellipse? Ellipse { get; set; }

    /// <summary>
    ///     A 2D set of lines drawn on top of the regular point. Follows the CUI polyline schema.
    /// </summary>
    [XmlElement("polyline", IsNullable = true)]
    public Polyline? Polyline { get; set; }

    /// <summary>
    ///     A 2D shape drawn on top of the regular point. Follows the CUI dxf schema.
    /// </summary>
    [XmlElement("dxf", IsNullable = true)]
    public Dxf? Dxf { get; set; }

    /// <summary>
    /// These elements are declared IsNullable, so without these methods a null Ellipse, Polyline or
    /// Dxf would be written as an empty element marked xsi:nil. These methods leave the element out
    /// instead.
    /// </summary>
    public bool ShouldSerializeEllipse() => this.Ellipse != null;
    public bool ShouldSerializePolyline() => this.Polyline != null;
    public bool ShouldSerializeDxf() => this.Dxf != null;
}

/// <summary>
///     A Detailed shape definition used when a point cannot represent the actual target area.
/// </summary>
public class Ellipse
{
    /// <summary>
    ///     Feet, Semi-Major axis of ellipse.
    /// </summary>
    [XmlAttribute("major")]
    public required decimal Major { get; set; }

    /// <summary>
    ///     Feet, Semi-Minor axis of ellipse.
    /// </summary>
    [XmlAttribute("minor")]
    public required decimal Minor { get; set; }

    /// <summary>
    ///     Degrees from True North.
    /// </summary>
    [XmlAttribute("angle")]
    public required decimal Angle { get; set; }

    /// <summary>
    ///     Optional. A unique orger of precedence to resolve overlapping ellipses. Higher value = Lower priority.
    /// </summary>
    [XmlIgnore]
    public int? Level { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Level"/> property.
    /// </summary>
    [XmlAttribute("level")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int LevelXML
    {
        // Level is optional here, unlike Polyline.Level and Dxf.Level, which are always written,
        // as 0 when never set.
        get => this.Level ?? default;
        set { this.Level = value; }
    }
    public bool ShouldSerializeLevelXML() => Level.HasValue;
    /// <summary>
    ///     Optional. Set height in feet. Used for 3d solid ellipsoids.
    /// </summary>
    [XmlIgnore]
    public int? Extrude { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Extrude"/> property.
    /// </summary>
    [XmlAttribute("extrude")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public int ExtrudeXML
    {
        // Extrude is an int of feet, so a fractional height cannot be stored.
        get => this.Extrude ?? default;
        set { this.Extrude = value; }
    }
    public bool ShouldSerializeExtrudeXML() => Extrude.HasValue;
}

/// <summary>
///     A Series of geographic Vertices and an order of precedence.
/// </summary>
public class Polyline
{
    /// <summary>
    ///     A unique orger of precedence to resolve overlapping lines. Higher value = Lower priority.
    /// </summary>
    [XmlAttribute("level")]
    public int Level { get; set; }

    /// <summary>
    ///     Indicates whether the last point and the first point form an enclosed region.
    /// </summary>
    [XmlAttribute("closed")]
    public bool Closed { get; set; } = true;

    /// <summary>
    ///     Collection of geographic points
    /// </summary>
    [XmlElement("vertex")]
    public List<Vertex> Vertices { get; set; } = [];

    /// <summary>
    ///     An enclosed or unenclosed geographic region of 2D or 3D space.
    /// </summary>
    public class Vertex
    {
        /// <summary>
        ///     Geographic latitude.
        /// </summary>
        [XmlAttribute("lat")]
        public required decimal Latitude { get; set; }

        /// <summary>
        ///     Geographic longitude.
        /// </summary>
        [XmlAttribute("lon")]
        public required decimal Longitude { get; set; }

        /// <summary>
        ///     Height above the WGS84 ellipsoid in meters.
        /// </summary>
        [XmlIgnore]
        public decimal? Hae { get; set; }

        /// <summary>
        /// XML Serialization shim for the <see cref="Hae"/> property.
        /// </summary>
        [XmlAttribute("hae")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public decimal HaeXML
        {
            // Hae is optional per vertex, while Latitude and Longitude are always written. A
            // missing hae attribute leaves Hae null.
            get => this.Hae ?? default;
            set { this.Hae = value; }
        }
        public bool ShouldSerializeHaeXML() => Hae.HasValue;
    }
}

/// <summary>
///     An AutoCAD® DraWing eXchange Format (DXF®) file.
///     May also be as appropriate for other matching file types.
/// </summary>
public class Dxf
{
    /// <summary>
    ///     A unique orger of precedence to resolve overlapping files. Higher value = Lower priority.
    /// </summary>
    [XmlAttribute("level")]
    public required int Level { get; set; }
}

/// <summary>
///     A Detailed projection of a the sensor footprint based on Roll Pitch and Yaw.
/// </summary>
[XmlRoot("spatial")]
public class Spatial
{
    /// <summary>
    ///     Schema version.
    /// </summary>
    [XmlIgnore]
    public decimal? Version { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Version"/> property.
    /// </summary>
    [XmlAttribute("version")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal VersionXML
    {
        get => this.Version ?? default;
        set { this.Version = value; }
    }
    public bool ShouldSerializeVersionXML() => Version.HasValue;
    /// <summary>
    ///     Attitude of the sensor with respect to North, East, and Down.
    /// </summary>
    [XmlElement("attitude", IsNullable = true)]
    public Attitude? Attitude { get; set; }

    /// <summary>
    ///     Unused; Details the rotation rate of the sensor aperture or gimbal.
    /// </summary>
    [XmlElement("spin", IsNullable = true)]
    public Spin? Spin { get; set; }

    /// <summary>
    /// As in Shape, these keep a null Attitude or Spin out of the output instead of writing an
    /// xsi:nil element.
    /// </summary>
    public bool ShouldSerializeAttitude() => this.Attitude != null;
    public bool ShouldSerializeSpin() => this.Spin != null;
}

/// <summary>
///     Attitude of the sensor with respect to North, East, and Down.
/// </summary>
public class Attitude
{
    /// <summary>
    ///     Sensor roll in radians.
    /// </summary>
    [XmlAttribute("roll")]
    public required decimal Roll { get; set; }

    /// <summary>
    ///     Sensor Pitch in radians.
    /// </summary>
    [XmlAttribute("pitch")]
    public required decimal Pitch { get; set; }

    /// <summary>
    ///     Sensor yaw in radians.
    /// </summary>
    [XmlIgnore]
    public decimal? Yaw { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="Yaw"/> property.
    /// </summary>
    [XmlAttribute("yaw")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal YawXML
    {
        // Yaw is optional, while Roll and Pitch are required and always written, even as 0. These
        // values are radians, unlike the degrees used by Sensor.
        get => this.Yaw ?? default;
        set { this.Yaw = value; }
    }
    public bool ShouldSerializeYawXML() => Yaw.HasValue;
    /// <summary>
    ///     Roll angle error.
    /// </summary>
    [XmlIgnore]
    public decimal? ERoll { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="ERoll"/> property.
    /// </summary>
    [XmlAttribute("eRoll")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal ERollXML
    {
        // Each error value is optional and is written whether or not the matching angle is set.
        get => this.ERoll ?? default;
        set { this.ERoll = value; }
    }
    public bool ShouldSerializeERollXML() => ERoll.HasValue;
    /// <summary>
    ///     Pitch angle error.
    /// </summary>
    [XmlIgnore]
    public decimal? EPitch { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="EPitch"/> property.
    /// </summary>
    [XmlAttribute("ePitch")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal EPitchXML
    {
        get => this.EPitch ?? default;
        set { this.EPitch = value; }
    }
    public bool ShouldSerializeEPitchXML() => EPitch.HasValue;
    /// <summary>
    ///     Yaw angle error.
    /// </summary>
    [XmlIgnore]
    public decimal? EYaw { get; set; }

    /// <summary>
    /// XML Serialization shim for the <see cref="EYaw"/> property.
    /// </summary>
    [XmlAttribute("eYaw")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public decimal EYawXML
    {
        get => this.EYaw ?? default;
        set { this.EYaw = value; }
    }
    public bool ShouldSerializeEYawXML() => EYaw.HasValue;
}

/*
 * Empty XML-serializable class bound to the root element spin.
 */
using System.Xml.Serialization;

namespace CursorOnTarget.Models.Subschemas;

[XmlRoot("spin")]
public class Spin
{
}

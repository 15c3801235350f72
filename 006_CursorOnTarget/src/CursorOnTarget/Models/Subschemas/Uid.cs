/*
 * Empty XML-serializable class bound to the root element uid.
 */
using System.Xml.Serialization;

namespace CursorOnTarget.Models.Subschemas;

[XmlRoot("uid")]
public class Uid
{
}

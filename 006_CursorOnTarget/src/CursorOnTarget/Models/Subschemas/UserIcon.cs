/*
 * Empty XML-serializable class bound to the root element usericon.
 */
using System.Xml.Serialization;

namespace CursorOnTarget.Models.Subschemas;

[XmlRoot("usericon")]
public class UserIcon
{
}

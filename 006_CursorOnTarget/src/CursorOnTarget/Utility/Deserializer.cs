/*
 * Gives a named entry point for reading events, passing the packet and optional root straight to
 * Serializer.Deserialize.
 */
using CursorOnTarget.Models;
using System.Xml.Serialization;

namespace CursorOnTarget.Utility
{
    public static class Deserializer
    {
        public static Event? DeserializeEvent(string packet, XmlRootAttribute? rootAttribute = null)
        {
            return Serializer.Deserialize(packet, rootAttribute);
        }
    }
}

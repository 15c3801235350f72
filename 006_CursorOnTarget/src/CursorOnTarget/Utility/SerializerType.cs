/*
 * Names the two formats Serializer.Serialize can write an event in.
 */
namespace CursorOnTarget.Utility
{
    public enum SerializerType
    {
        XML,
        ATAKProtoBuf
    }
}

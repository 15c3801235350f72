/*
 * An empty interface that declares no members for implementers.
 */
namespace CursorOnTarget.Models
{
    public interface ICoTTag
    {
    }
}

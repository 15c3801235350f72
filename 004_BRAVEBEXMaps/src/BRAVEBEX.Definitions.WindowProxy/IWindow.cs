/*
 * Window interfaces that let code read a window's width.
 */
namespace BRAVEBEX.Definitions.WindowProxy
{
    public interface IWindow
    {
        double ActualWidth { get; }
    }

    /// <summary>
    /// Adds no members; it marks the main window.
    /// </summary>
    public interface IMainWindow : IWindow
    {
    }
}

/*
 * Holds two static routed UI commands, built once in the static constructor with display text, a
 * command name and this type as owner, for showing or hiding and clearing debug geometries.
 */
using System.Windows.Input;

namespace BRAVEBEX.Maps.GeometryDebugger
{
    public class Command
    {
        public static RoutedUICommand ShowHideGeometry { get; }
        public static RoutedUICommand ClearAllGeometries { get; }
        static Command()
        {
            ShowHideGeometry = new RoutedUICommand("Show Hide Geometry", "ShowHideGeometry", typeof(Command));
            ClearAllGeometries = new RoutedUICommand("Clear All Geometries", "ClearAllGeometries", typeof(Command));
        }
    }
}

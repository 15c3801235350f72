/*
 * Window code-behind that only loads its XAML-defined layout.
 */
using System.Windows;

namespace BRAVEBEX.Maps.GeometryDebugger
{
    public partial class GeometryDebuggerView : Window
    {
        public GeometryDebuggerView()
        {
            InitializeComponent();

        }
    }
}

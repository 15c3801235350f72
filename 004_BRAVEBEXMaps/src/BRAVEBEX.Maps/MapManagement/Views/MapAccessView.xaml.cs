using System.Windows.Controls;

namespace BRAVEBEX.Maps.MapManagement.Views
{
    /// <summary>
    /// Logique d'interaction pour MapAccessView.xaml
    /// </summary>
    public partial class MapAccessView : UserControl
    {
        public MapAccessView()
        {
            // Must stay first so the XAML-defined elements exist before use.
            InitializeComponent();
        }
    }
}

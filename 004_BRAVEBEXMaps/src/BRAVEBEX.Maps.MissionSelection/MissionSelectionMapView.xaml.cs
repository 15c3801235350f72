/*
 * Code-behind that only loads the XAML for the mission selection map view.
 */
using System.Windows.Controls;

namespace BRAVEBEX.Maps.MissionSelection
{
    /// <summary>
    /// Logique d'interaction pour MissionSelectionMapView.xaml
    /// </summary>
    public partial class MissionSelectionMapView : UserControl
    {
        public MissionSelectionMapView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the vector dataset panel. It passes tree selection changes to the view model's
 * dataset manager for the selected dataset and does nothing while no dataset is selected.
 */
using System.Windows.Controls;
using Prism.Events;
using BRAVEBEX.Definitions.Geodesy;
using BRAVEBEX.Definitions.Localization;
using BRAVEBEX.Definitions.Tree;
using BRAVEBEX.Missions.Elements;
using System.Windows;
using System.Windows.Controls.Primitives;
using Geo;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Maps.MapManagement.Definitions;
using BRAVEBEX.Maps.Abstractions;
using BRAVEBEX.Maps.Abstractions.Viewing;
using BRAVEBEX.Maps.VectorFeatureNS;
using BRAVEBEX.Maps.MapManagement;

namespace BRAVEBEX.Maps.VectorFeatureNS
{
    /// <summary>
    /// Logique d'interaction pour VectorDatasetView.xaml
    /// </summary>
    public partial class VectorDatasetView : UserControl
    {
        public VectorDatasetView()
        {
            InitializeComponent();
        }

        private void DatasetTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A new tree value that is not an ITreeItemVM is passed as null, which clears the item
            // selection in the manager.
            if (DataContext is VectorDatasetVM model && model.SelectedDataset != null)
                model.VectorDatasetManager.SelectItem(model.SelectedDataset, e.NewValue as ITreeItemVM);
        }
    }
}

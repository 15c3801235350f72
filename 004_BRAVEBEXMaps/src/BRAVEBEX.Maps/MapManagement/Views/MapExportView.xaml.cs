/*
 * Ties the export view to its MapExportVM: loading may show map overlays, unloading hides them,
 * and the chosen combo box index becomes the maximum LOD index.
 */
using BRAVEBEX.Maps.MapManagement.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BRAVEBEX.Maps.MapManagement.Views
{
	/// <summary>
	/// Interaction logic for MapExportView.xaml
	/// </summary>
	public partial class MapExportView : UserControl
	{
		public MapExportView()
		{
			InitializeComponent();
		}

		private void MapExportView_Unloaded(object sender, RoutedEventArgs e)
		{
			if(DataContext != null)
				(DataContext as MapExportVM).HideMapOverlays();
		}

		private void MapExportView_Loaded(object sender, RoutedEventArgs e)
		{
			if(DataContext != null)
				(DataContext as MapExportVM).MaybeShowMapOverlays();
		}

		private void LodComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedIndex is -1 when the combo box has no selection, so that value is never
			// written to MaxLODIndex.
			if(DataContext is MapExportVM model && sender is ComboBox comboBox && comboBox.SelectedIndex >= 0)
				model.ExportModel.MaxLODIndex = comboBox.SelectedIndex;
		}
	}
}

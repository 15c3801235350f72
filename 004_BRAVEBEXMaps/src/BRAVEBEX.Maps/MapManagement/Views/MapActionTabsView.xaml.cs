/*
 * Forwards tab selection changes to the view model, reporting only whether the export tab is now
 * the selected one.
 */
using BRAVEBEX.Maps.MapManagement.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BRAVEBEX.Maps.MapManagement.Views
{
	/// <summary>
	/// Interaction logic for MapActionTabsView.xaml
	/// </summary>
	public partial class MapActionTabsView : UserControl
	{
		public MapActionTabsView()
		{
			InitializeComponent();
		}

		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignored while the DataContext is not a MapActionTabsVM.
			if(DataContext is MapActionTabsVM viewModel)
				viewModel.SelectedTabChanged(MapExportTab.IsSelected);
		}
	}
}

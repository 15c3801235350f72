/*
 * Initializes the MapUserOverlayVM when the view loads and notifies it whenever the layer list
 * selection changes.
 */
using BRAVEBEX.Maps.MapManagement.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BRAVEBEX.Maps.MapManagement.Views
{
	/// <summary>
	/// Логика взаимодействия для MapUserOverlayView.xaml
	/// </summary>
	public partial class MapUserOverlayView : UserControl
	{
		public MapUserOverlayView()
		{
			InitializeComponent();
		}

		private void MapUserOverlayView_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		private void MapUserOverlayView_Loaded(object sender, RoutedEventArgs e)
		{
			if(DataContext is MapUserOverlayVM model)
				model.Init();
		}

		private void LayerListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only a notification is passed; the view model gets no added or removed items from
			// the event arguments.
			if(DataContext is MapUserOverlayVM model)
				model.OnSelectionChanged();
		}
	}
}

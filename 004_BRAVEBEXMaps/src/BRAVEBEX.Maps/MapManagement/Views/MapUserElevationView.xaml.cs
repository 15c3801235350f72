/*
 * Initializes the MapUserElevationVM when the view is loaded; unloading makes no view model call.
 */
using BRAVEBEX.Maps.MapManagement.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace BRAVEBEX.Maps.MapManagement.Views
{
	/// <summary>
	/// Логика взаимодействия для MapUserElevationView.xaml
	/// </summary>
	public partial class MapUserElevationView : UserControl
	{
		public MapUserElevationView()
		{
			InitializeComponent();
		}

		private void MapUserElevationView_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Loaded fires again whenever the control re-enters the visual tree, so Init may run
		/// repeatedly.
		/// </summary>
		private void MapUserElevationView_Loaded(object sender, RoutedEventArgs e)
		{
			if(DataContext is MapUserElevationVM model)
				model.Init();
		}
	}
}

/*
 * Lets a button click toggle the map mode through the MapModeSelector of the MapToolsVM set as
 * DataContext.
 */
using System.Windows.Controls;

namespace BRAVEBEX.Maps.MapManagement.Views
{
	/// <summary>
	/// Логика взаимодействия для MapToolsView.xaml
	/// </summary>
	public partial class MapToolsView : UserControl
	{
		public MapToolsView()
		{
			InitializeComponent();
		}

		private void OnMapModeButtonClick(object sender, System.Windows.RoutedEventArgs e)
		{
			if(DataContext is ViewModels.MapToolsVM model)
				model.MapModeSelector.ToggleMapMode();
		}
	}
}

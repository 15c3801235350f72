using BRAVEBEX.Maps.Basemaps;
using BRAVEBEX.Maps.MapManagement.ViewModels;
using System.Windows.Controls;

namespace BRAVEBEX.Maps.MapManagement.Views
{
	/// <summary>
	/// Interaction logic for MapSelectionView.xaml
	/// </summary>
	public partial class MapSelectionView : UserControl
	{
		/// <summary>
		/// Stays false until the first SelectionChanged, which sets up the basemaps.
		/// </summary>
		private bool _initialized = false;
		public MapSelectionView()
		{
			InitializeComponent();
		}

		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(DataContext is MapSelectionVM model)
			{
				//Первое изменение вызывают конструктор и DataContext. Ниже идет код выбора начальной базовой карты
				if(!_initialized)
				{
					//можно выбирать как SelectedValuePath, так и индекс конкретного элемента
					int selectedIndex = model.InitializeBasemaps();
					// The handler is detached while the initial item is assigned, so the
					// assignment does not re-enter here.
					BasemapListBox.SelectionChanged -= ListBox_SelectionChanged;
					BasemapListBox.SelectedItem = model.SelectedBasemapDescriptor;
					BasemapListBox.SelectionChanged += ListBox_SelectionChanged;
					// The re-entrant event was suppressed, so the initial selection is reported
					// here exactly once.
					model.OnBasemapSelectedByUser(model.SelectedBasemapDescriptor);
					_initialized = true;
				}
				else if(e.AddedItems.Count > 0)
				{
					model.OnBasemapSelectedByUser(e.AddedItems[0] as BasemapDescriptor);
				}
			}
		}
	}
}

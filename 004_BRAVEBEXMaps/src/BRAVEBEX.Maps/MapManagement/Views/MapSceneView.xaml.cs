using System.Windows.Controls;

namespace BRAVEBEX.Maps.MapManagement.Views
{
	/// <summary>
	/// Interaction logic for MapSceneView.xaml
	/// </summary>
	public partial class MapSceneView : UserControl
	{
		/// <summary>
		/// No code-behind logic; the view is defined entirely in XAML.
		/// </summary>
		public MapSceneView()
		{
			InitializeComponent();
		}
	}
}

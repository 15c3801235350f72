using System.Windows.Controls;

namespace BRAVEBEX.Maps.MapManagement.Views
{
	/// <summary>
	/// Interaction logic for PreviewMapView.xaml
	/// </summary>
	public partial class PreviewMapView : UserControl
	{
		/// <summary>
		/// No code-behind logic; everything this view does comes from XAML.
		/// </summary>
		public PreviewMapView()
		{
			InitializeComponent();
		}
	}
}
